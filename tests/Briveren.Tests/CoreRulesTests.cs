/*
 * Tests run the repository service, time-left formatting, unit conversions, message container
 * framing and client data serialization through the core environment, checking values written and
 * then read back. Each test writes its own data with new ids and reads only that data back, so
 * earlier rows in the environment do not change the results. The collection attribute groups these
 * tests so xUnit does not run them in parallel with each other.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Briveren.BriverenServer.Messages;
using Briveren.Client.Data.Model;
using Briveren.Client.Data.Serializers;
using Briveren.Client.Localization;
using Briveren.Client.Services.Services;
using Briveren.Cyradex;
using Briveren.Data.General;
using Briveren.Data.Tracking;
using Briveren.ServerBase.Messages;
using Xunit;

namespace Briveren.Tests
{
    [Collection("core")]
    public class CoreRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the environment is opened before every
        /// test.
        /// </summary>
        public CoreRulesTests()
        {
            CoreEnvironment.Open();
        }

        [Fact]
        public void AddedExpenseAndFuelUpAreStoredWithTheirTripBookChanges()
        {
            var accountId = Guid.NewGuid();
            // The highest existing change version, or 0 when there are none, marks where this
            // test's own trip book changes begin.
            int lastVersion = BriverenRepositoryService.GetTripBookChangeItems(0).Select(c => c.Version).DefaultIfEmpty(0).Max();

            BriverenRepositoryService.AddExpense(accountId, null, null, 125000, Time.Now, "parking", null);
            BriverenRepositoryService.AddFuelUp(accountId, 7, 100000, false, false, 500000, 40, 1.25, Time.Now, null, null);

            var expenses = BriverenRepositoryService.GetExpenses(accountId).ToList();
            Assert.Equal(2, expenses.Count);
            Assert.Contains(expenses, e => e.ExpenseType == ExpenseType.General && e.TotalCostBm == 125000 && e.Note == "parking");
            Assert.Contains(expenses, e => e.ExpenseType == ExpenseType.FuelUp && e.UnitCount == 40 && e.Odometer == 100000);

            var changes = BriverenRepositoryService.GetTripBookChangeItems(lastVersion).ToList();
            // Each added item, the fuel-up included, must have exactly one change whose ExpenseId
            // matches. Both sides are sorted so the order in which they are returned does not
            // matter.
            Assert.Equal(expenses.Select(e => e.ExpenseId).OrderBy(i => i), changes.Select(c => c.ExpenseId.Value).OrderBy(i => i));
            Assert.All(changes, c => Assert.Equal(TripBookChangeType.NewExpenseAdded, c.ChangeType));
        }

        [Fact]
        public void ManualTripIsReadBackWithItsTrackAndExported()
        {
            var trackGroupId = Guid.NewGuid();
            // The trip runs from start to start + 1800, which the Duration assertion reads back as
            // 1800.
            int start = Time.Now - 3600;
            BriverenRepositoryService.InsertManualTrackGroup(trackGroupId, "To the \"new\" office", 12500, Permission.Private, start, start + 1800,
                null, 1000000, 1012500, null, "Home street 1", "Office road 2", null, null, null, null);

            var trackGroup = BriverenRepositoryService.GetTrackGroup(trackGroupId);
            Assert.Equal("To the \"new\" office", trackGroup.Name);
            var track = Assert.Single(trackGroup.Tracks);
            Assert.True(track.IsClosed);
            Assert.Equal(1800, track.Duration);
            Assert.Equal(12500, track.TrackLength);

            Func<MeasurementUnitsEnum, string> export = units =>
            {
                using (var stream = new MemoryStream())
                {
                    BriverenRepositoryService.ExportTripBookToCsv(stream, units);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            };
            string csv = export(MeasurementUnitsEnum.Metric);
            // In the CSV the field is wrapped in quotes and each inner quote is doubled.
            Assert.Contains("\"To the \"\"new\"\" office\"", csv);
            Assert.Contains("Office road 2", csv);

            // distances are in the large unit that the unit column names
            Assert.Contains("\"6.7\",\"0\",\"\",\"540.0\",\"546.7\",\"nmi\"", export(MeasurementUnitsEnum.NauticalMiles));
            Assert.Contains("\"7.8\",\"0\",\"\",\"621.4\",\"629.1\",\"mi\"", export(MeasurementUnitsEnum.ImperialYards));
        }

        [Fact]
        public void TimeLeftIsCountedInDaysHoursOrMinutes()
        {
            // The culture is set to English so the pluralized texts can be compared as English
            // strings.
            i18n.Culture = new CultureInfo("en");
            var now = new DateTime(2025, 3, 10, 8, 0, 0, DateTimeKind.Utc);
            // Five hours is not over one day but is over two hours, so the hours branch gives
            // (int)5. Thirty minutes falls through to the minutes branch.
            Assert.Equal("5 hours left", now.AddHours(5).ToTimeLeftFormat(now));
            Assert.Equal("30 minutes left", now.AddMinutes(30).ToTimeLeftFormat(now));
        }

        [Fact]
        public void PricesCostsAndDistancesFollowTheChosenUnits()
        {
            // The last argument is the number of decimal places compared. A price of 1 per litre
            // becomes 4.54609 per UK gallon, because a UK gallon holds 4.54609 litres.
            Assert.Equal(4.54609, Measurement.ConvertFuelItemPrice(1, FuelVolumeUnit.Litres, FuelVolumeUnit.UkGallons), 5);
            Assert.Equal(1.20095, Measurement.ConvertFuelItemPrice(1, FuelVolumeUnit.UsGallons, FuelVolumeUnit.UkGallons), 5);
            Assert.Equal(0.83267, Measurement.ConvertFuelItemPrice(1, FuelVolumeUnit.UkGallons, FuelVolumeUnit.UsGallons), 5);
            Assert.Equal(1.60934, 1d.ToLocalCostPerMileage(MeasurementUnitsEnum.Imperial), 5);
            // 1852 metres is one nautical mile, so the value in nautical miles is 1.
            Assert.Equal(1, Distance.FromCyradexDistance(1852, (int)DistanceUnit.NauticalMiles).Value, 5);
        }

        [Fact]
        public void MessageContainerRoundTripsThroughRc4Framing()
        {
            // The same key bytes are used to write and to read the frame.
            var key = Encoding.ASCII.GetBytes("session-key");
            var container = new MessageContainer(new MessageBase[] { new MessageResponseBriverenGeneric { ContainerDecodedOk = true, IsSessionValid = true, MyIntSyncParameters = new System.Collections.Generic.Dictionary<int, int> { { 1007, 42 } } } });
            container.RequestingResponse = true;

            byte[] frame = container.Serialize(32768, key);
            // The first four bytes of the frame are dropped, so the deserializer gets only the
            // body.
            byte[] body = frame.Skip(4).ToArray();

            var read = new MessageContainerDeserializer().Deserialize(new BriverenMessageDeserializer(), body, key);
            Assert.True(read.RequestingResponse);
            var response = Assert.IsType<MessageResponseBriverenGeneric>(Assert.Single(read.Messages));
            Assert.True(response.IsSessionValid);
            Assert.Equal(42, response.MyIntSyncParameters[1007]);
            // Reading the body with a different key gives null instead of a message.
            Assert.Null(new MessageContainerDeserializer().Deserialize(new BriverenMessageDeserializer(), frame.Skip(4).ToArray(), Encoding.ASCII.GetBytes("other")));
        }

        [Fact]
        public void ClientDataSerializerRoundTripsTrackPoints()
        {
            var points = new TrackPointsDataSet();
            points.TrackPointsList.Add(new TrackPoint { RecordedOnSutc = 500, DistanceFromStart = 120, Position = new Position { X = 1443000, Y = 5008000, Speed = 55 } });
            // The second point has no Position, and the last assertion checks that it reads back
            // with HasData false.
            points.TrackPointsList.Add(new TrackPoint { RecordedOnSutc = 530, DistanceFromStart = 480 });

            var serializer = new BriverenClientDataSerializer();
            var stream = new MemoryStream();
            serializer.Serialize(stream, points);
            // The stream is rewound so that reading starts at the first serialized byte.
            stream.Position = 0;
            var read = (TrackPointsDataSet)serializer.Deserialize(stream, null, typeof(TrackPointsDataSet));

            Assert.Equal(new[] { 500, 530 }, read.TrackPointsList.Select(p => p.RecordedOnSutc));
            Assert.Equal(480, read.TrackPointsList[1].DistanceFromStart);
            Assert.Equal(5008000, read.TrackPointsList[0].Position.Y);
            Assert.False(read.TrackPointsList[1].HasData);
        }
    }
}
