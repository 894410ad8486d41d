/*
 * Drives the app's Expenses screen through a device host against a TripServer started for each
 * test on a new temporary folder. It checks results in three places: the host's screen output, the
 * device's SQLite database, and the expense records the server received by sync. Each test opens
 * the screen with OpenExpenses and sends commands through Run, which fails on any crash or error
 * line. It then reads the database with Scalar and polls the server with ServerExpenses. Server
 * state is read and changed only under its Lock, and host and server are disposed after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Briveren.BriverenServer.Messages;
using DroidHost;
using SQLite;
using TripServer;
using Xunit;

namespace Briveren.Tests
{
    /// <summary>
    /// Expenses, fuel-ups and vehicle services, run from the device host against the
    /// TripServer hosted here: the Expenses screen is open when a test starts.
    /// </summary>
    [Collection("core")]
    public class ExpenseTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own device folder and
        /// its own freshly started server; NewFolder only generates the path.
        /// </summary>
        private readonly string device = SignInTests.NewFolder("device");
        private readonly Server server = SignInTests.StartServer(SignInTests.NewFolder("server"));
        /// <summary>
        /// Stays null until OpenExpenses runs, which is why Dispose checks it.
        /// </summary>
        private HostSession host;

        /// <summary>
        /// Runs once, before the first instance is built, so the variable is set before any field
        /// starts a server or any host session opens.
        /// </summary>
        static ExpenseTests()
        {
            Environment.SetEnvironmentVariable("BRIVEREN_SERVER", "http://127.0.0.1:" + CoreEnvironment.ServerHttpPort);
        }

        /// <summary>
        /// Called by xUnit after each test: the host is disposed first, then the server, which is
        /// disposed even when the test never opened a host.
        /// </summary>
        public void Dispose()
        {
            if (host != null)
            {
                host.Dispose();
            }
            server.Dispose();
        }

        private void OpenExpenses()
        {
            // Assigned before the asserts below, so Dispose still ends a session whose start
            // output was wrong.
            host = new HostSession(device);
            // Starting on the dashboard means the device signed in against this test's server.
            Assert.StartsWith("DashboardActivity", host.StartOutput);
            // The wait runs before the click, and the combined output must report the Expenses
            // activity.
            Assert.Contains("on ExpensesActivity", Run("wait 2", "click expensesButton"));
        }

        /// <summary>
        /// Runs the commands; none may fail or crash the app.
        /// </summary>
        private string Run(params string[] commands)
        {
            // Outputs are joined in command order, and the crash and error checks run on the whole
            // text after the last command, so a failure is reported only once every command has
            // been sent.
            var output = new StringBuilder();
            foreach (var command in commands)
            {
                output.Append(host.Send(command));
            }
            var text = output.ToString();
            Assert.DoesNotContain("crash ", text);
            Assert.DoesNotContain("error: ", text);
            return text;
        }

        /// <summary>
        /// The expenses the server holds once they satisfy the condition (or after 20 s).
        /// </summary>
        private List<MessageRequestResponseExpenseSync> ServerExpenses(Func<List<MessageRequestResponseExpenseSync>, bool> done)
        {
            // The deadline is 20 s; the predicate is still checked at least once, even when the
            // deadline has already passed.
            var end = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                lock (server.State.Lock)
                {
                    // The copy is taken and tested while the lock is held, so the predicate sees a
                    // list the server cannot change under it.
                    var expenses = server.State.Expenses.ToList();
                    // On timeout the last copy is returned without failing; the caller's asserts
                    // then report the mismatch.
                    if (done(expenses) || DateTime.UtcNow > end)
                    {
                        return expenses;
                    }
                }
                // Sleeping outside the lock lets the server update its state between polls.
                Thread.Sleep(200);
            }
        }

        private T Scalar<T>(string sql)
        {
            // Exactly one file matching db_* must exist in the device's files folder; Single
            // throws when there is none or several.
            var db = Directory.GetFiles(Path.Combine(device, "files"), "db_*").Single();
            // Each query opens its own connection, which is closed before the value is returned.
            using (var connection = new SQLiteConnection(db))
            {
                return connection.ExecuteScalar<T>(sql);
            }
        }

        /// <summary>
        /// Adds an expense of the given cost for the vehicle at spinner position 1, leaving every
        /// other field as the form opens it.
        /// </summary>
        private void AddExpense(string cost)
        {
            Run("menu NewExpense", "select spinnerVehicleSelector_Vehicles 1", "type TotalCostMoneyEditText " + cost, "click SaveButton");
        }

        /// <summary>
        /// Enters odometer, total and price per litre but no volume; the form derives the volume,
        /// e.g. 60 at 1.5 gives 40 L, as the consumption test checks.
        /// </summary>
        private void AddFuelUp(int odometerKm, string total, string pricePerLitre)
        {
            Run("menu NewConsumption", "select spinnerVehicleSelector_Vehicles 1", "click OdometerView1", "type OdometerValueEditText " + odometerKm,
                "click OdometerEditOkButton", "type totalCostEditText " + total, "type costPerUnitEditText " + pricePerLitre, "click saveButton");
        }

        /// <summary>
        /// Picks the first entry of the services dialog, which the CSV test reads back as the
        /// service's attribute.
        /// </summary>
        private void AddService(string cost)
        {
            Run("menu NewVehicleService", "select spinnerVehicleSelector_Vehicles 1", "click vehicleServicesControl_buttonEdit", "dialog 0",
                "click vehicleServicesDialogButtonOK", "type addServiceFragmentTotalCost " + cost, "click addServiceFragmentsaveButton");
        }

        [Fact]
        public void WithoutVehiclesTheVehicleTabsShowTheirMessageUntilASyncBringsThem()
        {
            // The server's vehicles are taken out before the host starts, so the first sync brings
            // none; the copy is kept to restore them later.
            List<VehicleRecord> vehicles;
            lock (server.State.Lock)
            {
                vehicles = server.State.Vehicles.ToList();
                server.State.Vehicles.Clear();
            }
            OpenExpenses();
            // Visits all three tabs, then tries a new fuel-up; the negative answer closes the
            // no-vehicles dialog.
            var output = Run("screen", "tab 1", "screen", "tab 2", "screen", "menu NewConsumption", "screen", "dialog negative");
            Assert.Contains("tab [0] \"Expenses\" [selected]", output);
            Assert.Contains("[0] \"No expenses | 0,00 EUR\"", output);
            Assert.Contains("TextView #messageTextView \"Add a vehicle to your account to record fuel-ups and see the consumption.\"", output);
            Assert.Contains("TextView #messageTextView \"Add a vehicle to your account to record vehicle services.\"", output);
            Assert.Contains("dialog AlertDialog \"No vehicles\"", output);

            lock (server.State.Lock)
            {
                // Putting the same records back lets the manual sync below bring them to the
                // device.
                server.State.Vehicles.AddRange(vehicles);
            }
            Assert.Contains("toast \"Synchronization requested.\"", Run("menu SyncManually"));
            // Leaving and reopening Expenses after the sync reloads the tabs, which now show the
            // fuel-up summary and the services list instead of their messages.
            output = Run("wait 3", "back", "click expensesButton", "tab 1", "screen", "tab 2", "screen");
            Assert.Contains(" | No fuel-ups | 0.00 L | 0,00 EUR\"", output);
            Assert.Contains("ListView #expenses_list", output);
            // Both seeded vehicles are now in the device's Asset table.
            Assert.Equal(2, Scalar<int>("SELECT COUNT(*) FROM Asset"));
        }

        [Fact]
        public void AnExpenseNeedsItsCostAndReachesTheListAndTheServer()
        {
            OpenExpenses();
            // Saving an empty form gives the error dialog; the positive answer closes it and
            // leaves the form open for the next commands.
            var output = Run("menu NewExpense", "click SaveButton", "screen", "dialog positive");
            Assert.Contains("dialog AlertDialog \"Error\" \"- Enter the total cost\"", output);

            // The date is today at 00:00, one tag is picked, and the note marks the row for the
            // query below.
            output = Run("select categorySpinner 2", "select spinnerVehicleSelector_Vehicles 1", "type TotalCostMoneyEditText 12.50",
                "click DateEditText", "dialog date " + DateTime.Today.ToString("yyyy-MM-dd"), "click TimeEditText", "dialog time 00:00",
                "click btnEditTags", "dialog 1", "click btnApply", "type NoteEditText City parking", "click SaveButton", "screen");
            Assert.Contains("[0] \"1 expense | 12,50 EUR\"", output);
            Assert.Contains(" - Parking | Skoda Octavia | 84250.0 km | 12,50 EUR\"", output);
            // Costs are stored scaled by 10000: 12.50 becomes 125000.
            Assert.Equal(125000, Scalar<long>("SELECT TotalCostBm FROM Expense WHERE Note = 'City parking' AND AssetId = 1"));
            Assert.Equal(2, Scalar<int>("SELECT COUNT(*) FROM ExpenseAttributeValueMapping"));

            // Waits until the server holds at least one expense; Single then requires exactly one.
            var sent = ServerExpenses(l => l.Any()).Single();
            Assert.Equal(125000, sent.TotalCostBm);
            // The odometer was not typed; the 84250.0 km shown for the vehicle is sent as
            // 84250000, that is, times 1000.
            Assert.Equal(84250000, sent.Odometer);
            // The server gets as many attribute values as the device has mapping rows.
            Assert.Equal(2, sent.AttributeValues.Length);

            // added while the fuel-ups or the services of its vehicle are shown, it stays out of them
            Run("tab 1");
            AddExpense("19.99");
            Assert.Contains(" | No fuel-ups | 0.00 L | 0,00 EUR\"", Run("screen"));
            Run("tab 2");
            AddExpense("19.99");
            Assert.Contains("[0] \"No expenses | 0,00 EUR\"", Run("screen"));
            // Both 19.99 expenses match; each is stored as 199900, and ExecuteScalar reads the
            // first row.
            Assert.Equal(199900, Scalar<long>("SELECT TotalCostBm FROM Expense WHERE TotalCostBm <> 125000"));
        }

        [Fact]
        public void TwoFullFuelUpsGiveTheConsumptionForTheVehicleAndPeriod()
        {
            OpenExpenses();
            // Total, price and amount are all missing and are listed together in one dialog.
            var output = Run("menu NewConsumption", "click saveButton", "screen", "dialog positive");
            Assert.Contains("dialog AlertDialog \"Missing fields\" \"- Enter the total cost\\n- Enter the price per unit\\n- Enter the amount of fuel\"", output);

            // The first fuel-up is dated three days back; below, the default period counts only
            // the second fuel-up, and period 5 counts both.
            output = Run("select spinnerVehicleSelector_Vehicles 1", "click OdometerView1", "type OdometerValueEditText 152800", "click OdometerEditOkButton",
                "type totalCostEditText 60", "type costPerUnitEditText 1.5", "click fuelUpDateEditText",
                "dialog date " + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"), "screen", "click saveButton");
            // The volume is derived from total and price: 60 / 1.5 = 40.00.
            Assert.Contains("EditText #volumeEditText \"40.00\"", output);
            // The second fuel-up goes the other way: 36 L at 1.6 gives a total of 57.60.
            Assert.Contains("EditText #totalCostEditText \"57.60\"", Run("menu NewConsumption", "select spinnerVehicleSelector_Vehicles 1",
                "click OdometerView1", "type OdometerValueEditText 153400", "click OdometerEditOkButton", "type volumeEditText 36",
                "type costPerUnitEditText 1.6", "screen", "click saveButton"));
            Assert.Contains(" | chart: 1 point | 1 fuel-up | 36.00 L | 57,60 EUR\"", Run("tab 1", "select spinnerVehicleSelector_Vehicles 1", "screen"));

            // Period 5 takes in both fuel-ups: 40 + 36 = 76 L and 60 + 57.60 = 117.60.
            output = Run("select spinnerTimePeriod 5", "screen");
            Assert.Contains("[0] \"6.0 | Average consumption L/100km |", output);
            Assert.Contains(" | chart: 1 point | 2 fuel-ups | 76.00 L | 117,60 EUR\"", output);
            // 600 km between odometers 152800 and 153400, with 36 L put in, gives 36 / 600 × 100 =
            // 6.0 L/100km.
            Assert.Contains(" | 36.0 L | +600.0 km | 6.0 L/100km\"", output);
            // Distance is stored times 1000, so 600 km is 600000; the odometer in the WHERE clause
            // is scaled the same way.
            Assert.Equal(600000, Scalar<int>("SELECT DistanceSinceLastFullTank FROM Expense WHERE Odometer = 153400000"));
            Assert.Equal(36d, Scalar<double>("SELECT LitersSinceLastFullTank FROM Expense WHERE Odometer = 153400000"));

            // a fuel-up of a vehicle deleted on the server still opens for editing
            lock (server.State.Lock)
            {
                // This is the vehicle both fuel-ups were recorded for; its SyncVersion is raised
                // past AssetsVersion along with the deletion flag, so the next sync carries the
                // deletion.
                var van = server.State.Vehicles.Single(v => v.Name == "VW Transporter");
                van.SyncVersion = server.State.AssetsVersion + 1;
                van.IsDeleted = true;
            }
            // After the sync, the type filter at position 2 and list entry 1 open that fuel-up.
            Run("menu SyncManually", "wait 3", "tab 0", "select ExpensesFragment_ExpenseTypeSpinner 2", "click ExpensesFragment_FuelUpListView 1");
            Assert.Contains("EditText #totalCostEditText \"57.60\"", Run("menu EditFuelUp", "screen"));
        }

        [Fact]
        public void AVehicleServiceIsChosenFromTheServicesAttribute()
        {
            OpenExpenses();
            // The first save, with no vehicle and no cost, gives the error; then services at
            // positions 0 and 1 are picked in the dialog.
            var output = Run("menu NewVehicleService", "click addServiceFragmentsaveButton", "screen", "dialog positive",
                "select spinnerVehicleSelector_Vehicles 1", "click vehicleServicesControl_buttonEdit", "screen", "dialog 0", "dialog 1",
                "click vehicleServicesDialogButtonOK", "type addServiceFragmentTotalCost 89.90", "click addServiceFragmentsaveButton", "tab 2", "screen");
            Assert.Contains("dialog AlertDialog \"Error\" \"- Select a vehicle\\n- Enter the total cost\"", output);
            // Carriage returns are stripped so the list lines match with plain newlines.
            Assert.Contains("  [0] \"Oil change\"\n  [1] \"Tyres\"\n  [2] \"Inspection\"", output.Replace("\r", string.Empty));
            Assert.Contains("[0] \"1 expense | 89,90 EUR\"", output);
            Assert.Contains(" | Oil change, Tyres\"", output);
            // There is one mapping row per picked service.
            Assert.Equal(2, Scalar<int>("SELECT COUNT(*) FROM ExpenseAttributeValueMapping"));
            // 89.90 scaled by 10000 is 899000, which picks the service out of the server's
            // expenses.
            Assert.Equal(2, ServerExpenses(l => l.Any()).Single(e => e.TotalCostBm == 899000).AttributeValues.Length);
        }

        [Fact]
        public void EachKindIsViewedEditedAndDeletedAndTheServerGetsTheChanges()
        {
            OpenExpenses();
            AddExpense("12.50");
            AddFuelUp(152800, "60", "1.5");
            AddService("89.90");

            // The first entry of the filtered list is the expense: its total is set to 15, then it
            // is deleted.
            var output = Run("select ExpensesFragment_ExpenseTypeSpinner 1", "click ExpensesFragment_FuelUpListView 1", "menu action_edit",
                "type totalCostEditText 15", "click saveButton", "screen", "menu action_delete", "dialog positive", "screen");
            Assert.Contains("TextView #totalCostTextView \"15,00 EUR\"", output);
            // The expense shows the vehicle's odometer, though none was typed.
            Assert.Contains("TextView #odometerTextView \"84250.0 km\"", output);
            Assert.Contains("[0] \"No expenses | 0,00 EUR\"", output);

            // Changing the volume to 30 L at the unchanged 1.5 price gives the 45.00 total checked
            // below.
            output = Run("tab 1", "select spinnerVehicleSelector_Vehicles 1", "click fuelUpListView 1", "menu EditFuelUp", "type volumeEditText 30",
                "click saveButton", "screen", "menu DeleteFuelUp", "dialog positive", "screen");
            Assert.Contains("TextView #volumeTextView \"30.00 L\"", output);
            Assert.Contains("TextView #totalCostTextView \"45,00 EUR\"", output);
            Assert.Contains("TextView #odometerTextView \"152800.0 km\"", output);
            Assert.Contains("No fuel-ups", output);

            output = Run("tab 2", "click expenses_list 1", "menu EditVehicleManagerServiceMenu", "type totalCostEditText 99", "click saveButton",
                "screen", "menu DeleteVehicleManagerServiceMenu", "dialog positive", "screen");
            Assert.Contains("TextView #totalCostTextView \"99,00 EUR\"", output);
            Assert.Contains("[0] \"No expenses | 0,00 EUR\"", output);
            // Deleting only moves rows to the trash: all three are still in the table with
            // IsInTrash set.
            Assert.Equal(3, Scalar<int>("SELECT COUNT(*) FROM Expense WHERE IsInTrash = 1"));

            Run("menu SyncManually");
            // Waits until the server holds exactly three expenses, all of them in the trash.
            var sent = ServerExpenses(l => l.Count == 3 && l.All(e => e.IsInTrash));
            Assert.All(sent, e => Assert.True(e.IsInTrash));
            // The edited totals, scaled by 10000 and sorted, are 15.00, 45.00 and 99.00.
            Assert.Equal(new long[] { 150000, 450000, 990000 }, sent.Select(e => e.TotalCostBm).OrderBy(c => c));
        }

        [Fact]
        public void EachListIsExportedAsCsvAndShared()
        {
            OpenExpenses();
            AddExpense("12.50");
            AddFuelUp(152800, "60", "1.5");
            AddService("89.90");
            // Every export below writes this same file, so each read sees only the latest export.
            var csv = Path.Combine(device, "sdcard", "Prineren", "expenses.csv");

            var output = Run("menu ExpensesFragmentMenu_ExportCsv", "wait 1");
            Assert.Contains("intent Intent action=android.intent.action.CHOOSER", output);
            Assert.Contains("android.intent.action.SEND type=text/csv android.intent.extra.STREAM=[file://" + csv + "]", output);
            var rows = File.ReadAllLines(csv);
            // Rows after the first two hold one entry each; their first column names the kind, and
            // sorting ignores row order.
            Assert.Equal(new[] { "\"Expense\"", "\"Fuel-up\"", "\"Service\"" }, rows.Skip(2).Select(r => r.Split(',')[0]).OrderBy(t => t));

            // Exports only the fuel-ups of the selected vehicle.
            Assert.Contains("android.intent.action.SEND type=text/csv", Run("tab 1", "select spinnerVehicleSelector_Vehicles 1", "menu action_fuelUps_exportAsCsv", "wait 1"));
            rows = File.ReadAllLines(csv);
            // Two leading lines plus the single fuel-up: the earlier three-entry file was
            // replaced.
            Assert.Equal(3, rows.Length);
            Assert.StartsWith("\"Fuel-up\",", rows[2]);
            // The price per unit is written with three decimals and the total with two, each
            // followed by the currency.
            Assert.Contains("\"VW Transporter\",\"152800.0\",\"km\",\"40.0\",\"L\",\"1,500 EUR\",\"60,00 EUR\"", rows[2]);

            Assert.Contains("android.intent.action.SEND type=text/csv", Run("tab 2", "menu export_csv", "wait 1"));
            rows = File.ReadAllLines(csv);
            Assert.Equal(3, rows.Length);
            Assert.StartsWith("\"Service\",", rows[2]);
            // The service's attribute is the first entry that AddService picked.
            Assert.EndsWith("\"Vehicle service:Oil change\"", rows[2]);
        }
    }
}
