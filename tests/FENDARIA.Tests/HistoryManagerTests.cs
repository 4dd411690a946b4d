/*
 * Checks HistoryManager against the device_history.db file next to the test binaries. The file is
 * deleted before each test, so every test starts from the same six readings. Readings go into one
 * table per month. The tests cover saving, querying by range, month and filters, picking the
 * newest 100, listing months with data, exporting to CSV and Excel, and deleting by month or by
 * device.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using FENDARIA;
using Xunit;

namespace FENDARIA.Tests
{
    public class HistoryManagerTests : IDisposable
    {
        /// <summary>
        /// Deleted in the constructor so each test's HistoryManager starts from an empty database
        /// at this path.
        /// </summary>
        private static readonly string DbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device_history.db");
        private static readonly DateTime March = new DateTime(2030, 3, 1), April = new DateTime(2030, 4, 1);
        /// <summary>
        /// A new temp name per test, so export files never collide; Dispose deletes it.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        private readonly HistoryManager _history;

        public HistoryManagerTests()
        {
            File.Delete(DbPath);
            _history = new HistoryManager();
            // Two months, two addresses: address 1 in mA (unit 0), address 2 in A (unit 1).
            foreach (var day in new[] { March.AddDays(4), March.AddDays(9), April.AddDays(2) })
                foreach (byte address in new byte[] { 1, 2 })
                    _history.Save(new DeviceHistoryRecord { Timestamp = day.AddHours(address), Address = address, RValue = day.Day + address / 10.0, IValue = 4.5, Unit = address - 1 });
        }

        public void Dispose() => File.Delete(_file);

        [Fact]
        public void Save_PutsEachReadingInTheTableOfItsMonth()
        {
            // March holds two days times two addresses, so four readings.
            Assert.Equal(4, _history.QueryByTimeRangeByYearAndMonth(2030, 3).Count);
            var april = _history.QueryByTimeRangeByYearAndMonth(2030, 4).Single(r => r.Address == 2);
            Assert.Equal(April.AddDays(2).AddHours(2), april.Timestamp);
            // 3.2 is day 3 plus 2 / 10 from the constructor.
            Assert.Equal(3.2, april.RValue);
            Assert.Equal(4.5, april.IValue);
            Assert.Equal(1, april.Unit);
        }

        [Fact]
        public void QueryByTimeRange_KeepsTheRangeAndTheFilters()
        {
            // The range ends between the two March days; both bounds are kept.
            var records = _history.QueryByTimeRange(March.AddDays(4).AddHours(1), March.AddDays(9));
            // The range runs from March 5 01:00 to March 10 00:00, so it takes both March 5
            // readings, newest first: 02:00 (address 2) before 01:00 (address 1).
            Assert.Equal(new byte[] { 2, 1 }, records.Select(r => r.Address));
            // Address 1 has one reading on each of the three days.
            Assert.Equal(3, _history.QueryByTimeRange(March, April.AddMonths(1), address: 1).Count);
            // Only address 2 was saved with unit 1.
            Assert.All(_history.QueryByTimeRange(March, April.AddMonths(1), unit: 1), r => Assert.Equal(2, r.Address));
            Assert.Single(_history.QueryByTimeRangeByYearAndMonth(2030, 3, 1, 0).Where(r => r.Timestamp.Day == 10));
        }

        [Fact]
        public void GetTop100Records_GivesTheNewest100AcrossMonths()
        {
            var december = new DateTime(2030, 12, 31, 23, 0, 0);
            // 99 December readings a minute apart plus the six from the fixture make 105. The top
            // 100 keep all of December and the newest fixture reading, April 3 02:00.
            for (int i = 0; i < 99; i++)
                _history.Save(new DeviceHistoryRecord { Timestamp = december.AddMinutes(-i), Address = 1 });

            var top = _history.GetYearTop100Records(2030);
            Assert.Equal(100, top.Count);
            Assert.Equal(december, top[0].Timestamp);
            Assert.Equal(April.AddDays(2).AddHours(2), top[99].Timestamp);
            var range = _history.GetTop100Records(March, April.AddDays(3), address: 1);
            // Address 1 within the range has three readings, returned newest first.
            Assert.Equal(new[] { April.AddDays(2), March.AddDays(9), March.AddDays(4) }, range.Select(r => r.Timestamp.Date));
        }

        [Fact]
        public void MonthsWithData_AreTheMonthsThatHaveATable()
        {
            // From January to June, only March and April have tables.
            Assert.Equal(new[] { March, April }, _history.GetMonthsWithData(March.AddMonths(-2), April.AddMonths(2)));
            // From April to September, only April has data, returned as month number 4.
            Assert.Equal(new[] { 4 }, _history.GetMonthsWithDataReturnNumber(April, April.AddMonths(5)));
            Assert.Equal(new[] { March, April }, _history.GetMonthsWithDataByYear(2030));
            Assert.Equal(new[] { 3, 4 }, _history.GetMonthsWithDataByYearReturnNumber(2030));
            Assert.Empty(_history.GetMonthsWithDataByYear(2031));
        }

        [Fact]
        public void ExportToCsv_WritesAHeaderAndOneLinePerReading()
        {
            // April with address 2 leaves one reading.
            _history.ExportToCsv(_file, April, April.AddMonths(1), 2);
            var lines = File.ReadAllLines(_file);
            Assert.Equal("Timestamp,Address,RValue,IValue,Unit", lines[0]);
            // The timestamp is in round-trip format and the values use a dot decimal point.
            Assert.Equal("2030-04-03T02:00:00.0000000,2,3.2,4.5,1", lines[1]);
            Assert.Equal(2, lines.Length);
        }

        [Fact]
        public void ExportToExcel_WritesTranslatedHeadersAndUnitTexts()
        {
            // The header texts come from LanguageManager, whose language is static and shared, so
            // English is set first.
            LanguageManager.SetLanguage("en-US");
            _history.ExportToExcelWithConditions(_file, March, April.AddMonths(1));
            using (var book = new XLWorkbook(_file))
            {
                var sheet = book.Worksheet(1);
                Assert.Equal(new[] { "Time", "Address", "Resistance", "Unit", "Current", "Unit" }, Enumerable.Range(1, 6).Select(c => sheet.Cell(1, c).GetString()));
                Assert.Equal("2030-03-10 02:00:00", sheet.Cell(2, 1).GetString());
                // Resistance is shown with Ω; unit 1 is shown as A, and unit 0 as mA in the row
                // below.
                Assert.Equal(new[] { "2", "10.2", "Ω", "4.5", "A" }, Enumerable.Range(2, 5).Select(c => sheet.Cell(2, c).GetString()));
                Assert.Equal("mA", sheet.Cell(3, 6).GetString());
                // A header row plus all six readings.
                Assert.Equal(7, sheet.LastRowUsed().RowNumber());
            }
        }

        [Fact]
        public void DeleteMonth_DropsTheWholeMonth()
        {
            // Any date in March drops the whole March table.
            _history.DeleteMonth(March.AddDays(20));
            Assert.Equal(new[] { April }, _history.GetMonthsWithDataByYear(2030));
            _history.DeleteDataByYearAndMonth(2030, 4);
            Assert.Empty(_history.QueryByTimeRange(March, April.AddMonths(1)));
        }

        [Fact]
        public void DeleteDeviceDataInMonth_RemovesOnlyThatDevicesReadings()
        {
            // Deleting address 1 in March leaves address 2's two March readings.
            _history.DeleteDeviceDataInMonth(March, 1);
            Assert.All(_history.QueryByTimeRangeByYearAndMonth(2030, 3), r => Assert.Equal(2, r.Address));
            Assert.Equal(2, _history.QueryByTimeRangeByYearAndMonth(2030, 3).Count);
            _history.DeleteDeviceDataInMonthNum(2030, 4, 2);
            // May has no table; the delete must not throw or touch other months.
            _history.DeleteDeviceDataInMonthNum(2030, 5, 2);
            Assert.Equal(1, _history.QueryByTimeRangeByYearAndMonth(2030, 4).Single().Address);
            Assert.Equal(2, _history.QueryByTimeRangeByYearAndMonth(2030, 3).Count);
        }
    }
}
