/*
 * Serves attributes and their values from a static in-memory cache. The cache is built from the
 * repository on first use and patched per attribute whenever one is inserted or updated, after
 * which OnAttributesUpdated is raised. The cache is only read or replaced inside code that holds
 * the shared `locker`. Lookups by attribute type (category, trip purpose, service, tag) scan the
 * visible attributes and return the first match or null. The remaining members pass vehicle
 * service schedules, company default intervals, purpose visibility mappings and their update
 * timestamps straight through to the repository under the lock.
 */
#define MONO
using System;
using System.Linq;
using System.Collections.Generic;
using Briveren.Client.Data.Model;
using Briveren.Client.Data.Serializers;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Db;
using Briveren.Data.General;
using Attribute = Briveren.Client.Data.Model.Attribute;

namespace Briveren.Client.Services.Services
{
    public partial class BriverenRepositoryService
    {
        /// <summary>
        /// When this event is called, attributes should reload.
        /// The problem is not with data integrity, but with data validity
        /// Attributes are not always used, instead Ids are transported and stored with expense.
        /// On some places previously, expense Attributes IDs where changed into names of strings, but 
        /// that does not work when user changes Attributes
        /// 
        /// Attributes when read from DB are not immutable, they change, but old references remain
        /// </summary>
        public static event Action OnAttributesUpdated;

        /// <summary>
        /// Takes the maximum AttributeSyncVersion over every cached attribute, deleted ones
        /// included. For example, versions 3, 7 and 5 give 7.
        /// </summary>
        public static int GetAttributesSyncVersion()
        {
            lock (locker)
            {
                if (attributesInMemoryCache == null)
                {
                    FillAttributesInMemoryCache();
                }
                // empty DB can still result in empty sync values
                return attributesInMemoryCache.Attributes.Values.Any() ? attributesInMemoryCache.Attributes.Values.Max(aa => aa.AttributeSyncVersion) : 0;
            }
        }

        /// <summary>
        /// This and the next two getters read their timestamps straight from the repository without
        /// touching the attribute cache.
        /// </summary>
        public static int GetVehicleServiceScheduleAndIntervalOverrideUpdatedOnSutc()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetVehicleServiceScheduleAndIntervalOverrideUpdatedOnSutc();
            }
        }

        public static int GetPurposeVisibilityMappingUpdatedOnSutc()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetPurposeVisibilityMappingUpdatedOnSutc();
            }
        }
        public static int GetCompanyDefaultVehicleServiceIntervalUpdatedOnSutc()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetCompanyDefaultVehicleServiceIntervalUpdatedOnSutc();
            }
        }

        public static PurposeVisibilityMapping GetPurposeVisibilityMapping(int attributeValueId)
        {
            lock (locker)
            {
                return BriverenAppRepository.GetPurposeVisibilityMapping(attributeValueId);
            }
        }

        /// <summary>
        /// Persists the attribute, then refreshes only that attribute and its values in the cache
        /// instead of rebuilding everything.
        /// </summary>
        public static void InsertOrUpdateAttribute(Attribute attr)
        {
            lock (locker)
            {
                // The database is written first so that the re-read below returns the stored row.
                BriverenAppRepository.InsertOrUpdateAttribute(attr);
                // cache attributes
                if (attributesInMemoryCache == null)
                {
                    // When the cache was never built, a full fill already reads the new row, so no
                    // per-attribute patch is needed.
                    FillAttributesInMemoryCache();
                }
                else
                {
                    if (attributesInMemoryCache.Attributes.ContainsKey(attr.AttributeId))
                    {
                        attributesInMemoryCache.Attributes.Remove(attr.AttributeId);
                    }
                    // Ids are collected into a list first, because removing from the dictionary
                    // while enumerating its Values would throw InvalidOperationException.
                    List<Int32> toRemove = new List<Int32>();

                    foreach (int avIx in attributesInMemoryCache.AttributeValues.Values.Where(av => av.AttributeId == attr.AttributeId).Select(av => av.AttributeValueId))
                    {
                        toRemove.Add(avIx);
                    }
                    foreach (int av in toRemove)
                    {
                        attributesInMemoryCache.AttributeValues.Remove(av);
                    }


                    // The attribute is re-read from the repository rather than taken from `attr`,
                    // so the cache holds what the database returned.
                    Attribute attribute = BriverenAppRepository.GetAttribute(attr.AttributeId);

                    List<AttributeValue> attributeValues = new List<AttributeValue>();
                    attributeValues.AddRange(BriverenAppRepository.GetAllAttributeValues(attribute.AttributeId));

                    // Each value gets a back-reference to its parent. Dictionary.Add throws on a
                    // duplicate id, which is why this attribute's old values were removed above.
                    foreach (AttributeValue attributeValue in attributeValues)
                    {
                        attributeValue.Attribute = attribute;
                        attributesInMemoryCache.AttributeValues.Add(attributeValue.AttributeValueId, attributeValue);
                    }
                    attribute.AttributeValues = attributeValues;
                    attributesInMemoryCache.Attributes[attr.AttributeId] = attribute;
                }
                // Raised while `locker` is still held, unlike the asset events, so handlers run
                // inside the lock.
                FireOnAttributesUpdated();
            }
        }

        /// <summary>
        /// Skips deleted attributes and returns the first Category attribute in dictionary
        /// enumeration order, or null if none is visible.
        /// </summary>
        public static Attribute GetGeneralExpenseCategoryAttribute()
        {
            lock (locker)
            {
                IEnumerable<Attribute> existingAttributes = GetAvailableAttributes();
                foreach (Attribute attribute in existingAttributes)
                {
                    if (attribute.AttributeType != AttributeType.Category)
                        continue;
                    // Attribute for Category
                    return attribute;
                }
                return null;
            }
        }
        /// <summary>
        /// Passes true, so deleted attributes are searched too, unlike the category lookup.
        /// </summary>
        public static Attribute GetTripPurposeAttribute()
        {
            lock (locker)
            {
                IEnumerable<Attribute> existingAttributes = GetAvailableAttributes(true);
                foreach (Attribute attribute in existingAttributes)
                {
                    if (attribute.AttributeType != AttributeType.TripPurpose)
                        continue;
                    // Attribute for Trip Purpose
                    return attribute;
                }
                return null;
            }
        }
        /// <summary>
        /// Also includes deleted attributes; returns the first Service attribute found, or null.
        /// </summary>
        public static Attribute GetVehicleServiceAttribute()
        {
            lock (locker)
            {
                IEnumerable<Attribute> existingAttributes = GetAvailableAttributes(true);
                foreach (Attribute attribute in existingAttributes)
                {
                    if (attribute.AttributeType != AttributeType.Service)
                        continue;
                    // Attribute for Vehicle Service
                    return attribute;
                }
                return null;
            }
        }
        public static IEnumerable<Attribute> GetAvailableTagAttributes()
        {
            lock (locker)
            {
                // The filter runs over a list that GetAvailableAttributes has already built, so
                // enumerating it later does not touch the cache dictionary.
                return GetAvailableAttributes().Where(a => a.AttributeType == AttributeType.Tag);
            }
        }

        /// <summary>
        /// The signed-in account's view of the attributes held in its database.
        /// </summary>
        private static AccountContextInformation GetAccountContextInformation()
        {
            // Built from all cached attribute ids, so the cache must already be filled; every
            // caller here fills it first.
            return new AccountContextInformation(attributesInMemoryCache.Attributes.Keys);
        }

        /// <summary>
        /// Returns a materialised list of attributes that pass CanSeeAttribute, dropping deleted
        /// ones unless includeDeleted is true.
        /// </summary>
        private static IEnumerable<Attribute> GetAvailableAttributes(bool includeDeleted = false)
        {
            lock (locker)
            {
                if (attributesInMemoryCache == null)
                {
                    FillAttributesInMemoryCache();
                }
                if (includeDeleted)
                {
                    // GetAccountContextInformation is called again for every attribute the filter
                    // checks.
                    return attributesInMemoryCache.Attributes.Values.Where(att => GetAccountContextInformation().CanSeeAttribute(att.AttributeId)).ToList();
                }
                return attributesInMemoryCache.Attributes.Values.Where(att => !att.IsDeleted && GetAccountContextInformation().CanSeeAttribute(att.AttributeId)).ToList();
            }
        }

        public static IEnumerable<AttributeValue> GetAvailableAttributeValues(int attributeId)
        {
            lock (locker)
            {
                if (attributesInMemoryCache == null)
                {
                    FillAttributesInMemoryCache();
                }
                // An unknown attributeId throws KeyNotFoundException from the dictionary indexer.
                // Deleted values are filtered out.
                return attributesInMemoryCache.Attributes[attributeId].AttributeValues.Where(av => (av.IsDeleted == false));
            }
        }


        /// <summary>
        /// The attribute value ids go straight to the repository; the in-memory cache is not
        /// touched.
        /// </summary>
        internal static void AddAttributeValuesToTrackGroup(TrackGroupInfo tgInfo, int[] attributeValues)
        {
            lock (locker)
            {
                BriverenAppRepository.AddTrackGroupAttributeValuesToDb(tgInfo, attributeValues);
            }
        }

        public static AttributeValue GetAttributeValue(int attributeValueId)
        {
            lock (locker)
            {
                if (attributesInMemoryCache == null)
                {
                    FillAttributesInMemoryCache();
                }
                // An unknown attributeValueId throws KeyNotFoundException. The value returned is
                // the cached instance that other callers share.
                return attributesInMemoryCache.AttributeValues[attributeValueId];
            }
        }

        /// <summary>
        /// Replaces the cache object and loads it in two passes: first every attribute keyed by id,
        /// then each attribute's values with their back-references. Callers hold `locker`.
        /// </summary>
        private static void FillAttributesInMemoryCache()
        {
            attributesInMemoryCache = new AttributesInMemoryCache();
            // load from db
            foreach (Attribute attribute in BriverenAppRepository.GetAllAttributes())
            {
                attributesInMemoryCache.Attributes.Add(attribute.AttributeId, attribute);
            }
            foreach (Attribute attribute in attributesInMemoryCache.Attributes.Values)
            {
                List<AttributeValue> attributeValues = new List<AttributeValue>();
                attributeValues.AddRange(BriverenAppRepository.GetAllAttributeValues(attribute.AttributeId));
                foreach (AttributeValue attributeValue in attributeValues)
                {
                    attributeValue.Attribute = attribute;
                    attributesInMemoryCache.AttributeValues.Add(attributeValue.AttributeValueId, attributeValue);
                }
                attribute.AttributeValues = attributeValues;
            }
        }
        /// <summary>
        /// This and the next two writers pass their arguments straight to the repository under the
        /// lock, without touching the attribute cache.
        /// </summary>
        internal static void AddOrUpdateVehicleServiceScheduleAndIntervalOverride(int attributeValueId, int assetId, short? timeIntervalInMonths, int? distanceIntervalInMeters, Guid? lastExpenseId, int? lastServiceOnSutc, long? lastServiceOnOdometer, int? nextServiceOnSutc, long? nextServiceOnOdometer, int updatedOnSutc)
        {
            lock (locker)
            {
                BriverenAppRepository.AddOrUpdateVehicleServiceScheduleAndIntervalOverride(attributeValueId, assetId, timeIntervalInMonths, distanceIntervalInMeters, lastExpenseId, lastServiceOnSutc, lastServiceOnOdometer, nextServiceOnSutc, nextServiceOnOdometer, updatedOnSutc);
            }
        }
        public static void AddOrUpdateCompanyDefaultVehicleServiceInterval(int attributeValueId, short? timeIntervalInMonths, int? distanceIntervalInMeters, int updatedOnSutc)
        {
            lock (locker)
            {
                BriverenAppRepository.AddOrUpdateCompanyDefaultVehicleServiceInterval(attributeValueId, timeIntervalInMonths, distanceIntervalInMeters, updatedOnSutc);
            }
        }

        public static void AddOrUpdatePurposeVisibilityMapping(int attributeValueId, Permission permission, int updatedOnSutc)
        {
            lock (locker)
            {
                BriverenAppRepository.AddOrUpdatePurposeVisibilityMapping(attributeValueId, permission, updatedOnSutc);
            }
        }

    }
}
