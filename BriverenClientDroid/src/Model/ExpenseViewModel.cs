/*
 * Wraps a stored Expense for display, turning its raw fields into local units and formatted
 * strings. Unit, currency and format choices are read from the app settings on every property
 * access rather than cached, so a settings change shows up the next time a string is read. Most
 * string properties fall back to "n/a", "None", "No" or an empty string when the underlying value
 * is missing, and Volume, Odometer, Distance, cost and consumption figures pass through the
 * local-conversion helpers before formatting.
 */
using System;
using System.Linq;
using Android.App;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Cyradex;
using Briveren.Web;

namespace Briveren.Client.Droid.Model
{
    public class ExpenseViewModel
    {
        protected Activity activity;
        protected Expense expense;

        public ExpenseViewModel(Activity activity, Expense expense)
        {
            this.activity   = activity;
            this.expense    = expense;
        }

        public Expense Expense
        {
            get { return this.expense; }
            set { this.expense = value; }
        }

        /***** Globals ****/

        protected Data.Settings.AppSettings appSettings
        {
            get { return AppEnvironmentService.Instance.GetAppSettings(); }
        }

        string currencySymbol
        {
            get { return this.appSettings.CompanySettings.CurrencySettings.CurrencySymbol; }
        }

        /// <summary>
        /// The distance unit is derived from the regional measurement setting at whole-unit level
        /// and is shared by the distance and odometer strings.
        /// </summary>
        protected DistanceUnit distanceUnit
        {
            get
            {
                return Measurement.GetDistanceUnit
                (
                    appSettings.RegionalSettings.MeasurementUnit,
                    UnitLevel.Whole
                );
            }
        }

        protected FuelingUnit fuelingUnit
        {
            get { return this.appSettings.RegionalSettings.FuelingUnit;       }
        }

        /// <summary>
        /// The volume unit is derived from the fueling unit setting, so VolumeString,
        /// VolumeShortString and the consumption label depend on the same regional choice.
        /// </summary>
        protected FuelVolumeUnit volumeUnit
        {
            get { return Measurement.GetFuelVolumeUnit(fuelingUnit); }
        }

        /***** Expense fields specific strings *****/

        public Guid Id { get { return this.expense.ExpenseId; } }

        public DateTime SpentOn
        {
            // The stored time is a Cyradex timestamp, so it is converted first and then shown in
            // local time.
            get { return Time.FromCyradexTime(this.expense.SpentOnSutc).ToLocalTime(); }
        }

        public string DateString
        {
            get {  return SpentOn.ToAndroidShortDateString(activity); }
        }

        public string TimeString
        {
            get {  return SpentOn.ToShortTimeString(); }
        }

        public string SpentOnString
        {
            get { return string.Format("{0} {1}", DateString, TimeString); }
        }

		public double? Distance {
			get {
				// Copies the nullable distance through as a double, keeping null when no distance
				// since the last fill-up was recorded.
				return this.expense.DistanceSinceLastFillUp == null ? (double?)null : this.expense.DistanceSinceLastFillUp.Value;
			}
		}
		
		public double? Consumption {
			get {
				return this.expense.Consuption;
			}
		}
		
		public double Volume {
			get {
                return expense.UnitCount.ToLocalFuelVolume();
			}
		}



        public string VolumeString
        {
            get { return string.Format("{0} {1}", Volume.FuelVolumeFormat(volumeUnit), volumeUnit.GetText()); }
        }

        public string VolumeShortString
        {
            get { return string.Format("{0} {1}", Volume.ShortFuelVolumeFormat(volumeUnit), volumeUnit.GetText()); }
        }

        public string VolumeStringWithoutUnit
        {
            get { return Volume.ToString("F2").ToDotString(); }
        }

        public string DistanceString
        {
            get
            {
                // Missing distance shows "n/a"; otherwise the value is converted locally and
                // prefixed with a plus sign at one decimal, for example 300 giving "+300.0"
                // followed by the unit text.
                if (Distance == null) return "n/a";

                var valueToDisplay = Distance.Value.ToLocalDistanceValue(); 
                return string.Format("+{0} {1}", valueToDisplay.ToString("F1"), distanceUnit.GetText(false));
            }
        }

        public string CostPerMileageString
        {
            get
            {
                // CostPerKmBm is converted to a double money value, then to the local
                // cost-per-mileage basis, and only then formatted with the company's number
                // format, currency format and symbol.
                if (this.expense.CostPerKmBm == null) return "n/a";
                return this.expense.CostPerKmBm.Value.ToDoubleMoney().ToLocalCostPerMileage().FormatMoney
                (
                    this.appSettings.CompanySettings.CurrencySettings.MoneyNumberFormat,
                    this.appSettings.CompanySettings.CurrencySettings.CurrencyFormat,
                    this.currencySymbol
                );
            }
        }

        public string ConsumptionString
        {
            get
            {
                if (Consumption == null) return "n/a";
                // The consumption label uses the fueling unit's own text rather than the distance
                // or volume unit text.
                return string.Format("{0} {1}", Consumption.Value.ToLocalConsumption().ToString("F1"), appSettings.RegionalSettings.FuelingUnit.GetText() );
            }
        }

        public int? VehicleId { get { return this.expense.AssetId; } }

        public string VehicleString
        {
            get 
            { 
				// Both a null and a zero asset id give an empty string; only a non-zero id
				// triggers a repository lookup for the vehicle name.
				if( this.VehicleId != null ) {
					if( this.VehicleId.Value != 0 )
						return BriverenRepositoryService.GetAsset( this.expense.AssetId.Value).Name;
				}

				return string.Empty;
            }
        }

        public double? Odometer 
        { 
            get
            {
				if( this.expense.Odometer != null )
                	return this.expense.Odometer.Value.ToLocalOdometerValue();
				else
					return null;
            }
        }

        public string OdometerString
        {
            get
            {
                // One decimal place is used, so an odometer of 12345 appears as "12345.0" followed
                // by the distance unit text.
                return Odometer == null ? string.Empty : string.Format( "{0} {1}", Odometer.Value.ToString ("F1"), distanceUnit.GetText (false));
            }
        }

        public string OdometerWithDistanceString
        {
            get
            {
                // Without an odometer reading nothing is shown even if a distance exists; with
                // both, the result reads like "12345.0 km (+300.0 km)".
                if (Odometer == null)       return string.Empty;
                if (Distance  != null)      return string.Format("{0} ({1})", OdometerString, DistanceString);
                return OdometerString;
            }
        }

        public double PricePerUnit
        {
            get 
            { 
                return expense.CostPerUnitDm;
            }
        }

        public string PricePerUnitString
        {
            get
            {
                return PricePerUnit.ToLocalCostPerUnit().FormatMoney
                (
                    this.appSettings.CompanySettings.CurrencySettings.MoneyNumberFormat,
                    this.appSettings.CompanySettings.CurrencySettings.CurrencyFormat,
                    this.currencySymbol
                );
            }
        }

        public string PricePerUnitStringWithoutUnit
        {
            // Uses three fixed decimals, unlike the two used for totals and volumes, after
            // converting to the local cost-per-unit basis.
            get { return PricePerUnit.ToLocalCostPerUnit().ToString("F3").ToDotString(); }
        }

        public double TotalCost
        {
            get { return this.expense.TotalCostBm.ToDoubleMoney(); }
        }

        public string TotalCostString
        {
            get 
            {
                return TotalCost.FormatMoney
                (
                    this.appSettings.CompanySettings.CurrencySettings.MoneyNumberFormat,
                    this.appSettings.CompanySettings.CurrencySettings.CurrencyFormat,
                    this.currencySymbol,
                    true
                );
            }
        }

        public string TotalCostStringWithoutUnit
        {
            get { return TotalCost.ToString("F2").ToDotString(); }
        }

        /// <summary>
        /// Inverts the stored partial fill-up flag, so an expense counts as a full tank whenever it
        /// is not marked partial.
        /// </summary>
        public bool IsFullTank { get { return !this.expense.IsPartialFillUp; } }

        public string IsFullTankString 
        { 
            get 
            {  
                if (IsFullTank) return "Yes"; 
                return "No";
            }
        }

        public bool MissedPrevious { get { return this.expense.MissedPreviousFillUp; } }

        public string MissedPreviousString 
        { 
            get 
            {  
                if (expense.MissedPreviousFillUp) return "Yes"; 
                return "No";
            }
        }

        /***** Tags section *****/

        public AttributeValue Category { get { return this.expense.Category; } }

        public int? CategoryId
        {
            get
            {
                // A missing category yields a null id here and "None" in CategoryString.
                if (Category == null) return null;
                return Category.AttributeValueId;
            }
        }

        public string CategoryString
        {
            get
            {
                if (Category == null) return "None";
                return Category.Name;
            }
        }

        public int[] Tags
        {
            get
            {
                // Returns null rather than an empty array when the expense has no tag list, which
                // ShowTags relies on checking first.
                if (expense.Tags == null) return null;
                return expense.Tags.Select(a => a.AttributeValueId).ToArray();
            }
        }

        public int[] VehicleServicesIds
        {
            get
            {
                if (expense.ServiceAttributeValues == null) return null;
                return expense.ServiceAttributeValues.Select(a => a.AttributeValueId).ToArray();
            }
        }

        public string VehicleServicesString
        {
            get
            {
                var value = string.Empty;

                // Builds a string such as "Oil, Filter, " with a trailing separator after every
                // name, which the trim below removes.
                if (expense.ServiceAttributeValues != null && expense.ServiceAttributeValues.Any())
                {
                    foreach (var attributeValue in expense.ServiceAttributeValues)
                        value = String.Format("{0}{1}, ", value, attributeValue.Name);
                }
                // Trailing spaces are stripped first and then trailing commas, turning "Oil,
                // Filter, " into "Oil, Filter"; an empty list stays empty.
                if (value.Length > 1)
                {
                    value = value.TrimEnd(' ');
                    value = value.TrimEnd(',');
                }
                return value;
            }
        }

        public bool ShowTags
        {
            get
            {
                // Tags is recomputed on each read, so this projects the tag list twice when tags
                // exist.
                if (Tags != null && Tags.Count() > 0) return true;
                return false;
            }
        }

        /***** Note section *****/
        
        public string Note { get { return this.expense.Note; } }
        public bool ShowNote
        {
            get
            {
                // A note made only of whitespace is treated the same as no note.
                if (string.IsNullOrWhiteSpace(Note)) return false;
                return true;
            }
        }

        public ExpenseType Type { get { return this.expense.ExpenseType; } }

		public double? LitersSinceLastFullTank {
			get {
				return this.Expense.LitersSinceLastFullTank;
			}
		}
		
		public int? DistanceSinceLastFullTank {
			get {
				return this.expense.DistanceSinceLastFullTank;
			}
		}
		
	}
}
