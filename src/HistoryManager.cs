/*
 * Stores device readings in a local SQLite file with one table per calendar month, and reads them
 * back by time range, whole month, whole year or as the newest 100 rows. It also exports to CSV or
 * Excel and deletes a whole month or one address within a month. Save creates the month table on
 * first use. Every read builds the list of months the range touches with GetMonthRange, skips
 * months whose table is absent via TableExists, and queries the rest on one connection. Each
 * public operation opens its own connection inside the instance-wide _lock, so calls on the same
 * instance run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace FENDARIA
{
    public class HistoryManager
    {
        /// <summary>
        /// The file sits in the application's base directory, so every instance in the process
        /// points at the same file, while _lock only orders calls within one instance.
        /// </summary>
        private readonly string _dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device_history.db");
        private readonly object _lock = new object();
        public HistoryManager()
        {
            // Only the file is created here; month tables are created lazily by EnsureTable when
            // the first record for that month is saved.
            EnsureDatabase();
        }

        /// <summary>
        /// 确保数据库文件存在，如果不存在，则创建数据库文件
        /// </summary>
        private void EnsureDatabase()
        {
            // CreateFile makes an empty database file; when the file already exists nothing is
            // touched, so tables and rows from earlier runs are kept.
            if (!File.Exists(_dbPath))
            {
                SQLiteConnection.CreateFile(_dbPath);
            }
        }

        /// <summary>
        /// 获取历史记录表名,格式：history_yyyyMM
        /// </summary>
        /// <param name="time">记录当前时间</param>
        private string GetTableName(DateTime time)
        {
            // yyyyMM gives six digits after the prefix, e.g. any March timestamp of year YYYY maps
            // to history_YYYY03; the name is spliced into SQL text because table names cannot be
            // bound as parameters.
            return "history_" + time.ToString("yyyyMM");
        }

        /// <summary>
        /// 确保对应月份的历史记录表存在
        /// </summary>
        /// <param name="time"></param>
        private void EnsureTable(DateTime time)
        {
            var table = GetTableName(time);
            // Holding the lock keeps this statement from interleaving with other statements from
            // this instance; IF NOT EXISTS makes repeat calls for the same month a no-op.
            lock (_lock)
            {
                using (var conn = new SQLiteConnection("Data Source=" + _dbPath))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // Timestamp is TEXT holding the round-trip string written by Save; there
                        // is no key or unique constraint, so saving the same reading twice stores
                        // two rows.
                        cmd.CommandText = $"CREATE TABLE IF NOT EXISTS {table} (Timestamp TEXT, Address INTEGER, RValue REAL, IValue REAL, Unit INTEGER)";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 在数据读取成功时保存历史记录
        /// </summary>
        /// <param name="record"></param>
        public void Save(DeviceHistoryRecord record)
        {
            // The table comes from the record's own timestamp, not the current time, so a reading
            // is filed under the month in which it was taken.
            var table = GetTableName(record.Timestamp);
            // EnsureTable takes and releases the lock on its own connection, then the insert takes
            // it again, so the table exists before the INSERT runs.
            EnsureTable(record.Timestamp);
            lock (_lock)
            {
                using (var conn = new SQLiteConnection("Data Source=" + _dbPath))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = $"INSERT INTO {table} (Timestamp, Address, RValue, IValue, Unit) VALUES (@ts, @addr, @rval, @ival, @unit)";
                        // The "o" round-trip format keeps full tick precision and the
                        // DateTimeKind, and the query methods parse it back with RoundtripKind.
                        cmd.Parameters.AddWithValue("@ts", record.Timestamp.ToString("o"));
                        cmd.Parameters.AddWithValue("@addr", record.Address);
                        cmd.Parameters.AddWithValue("@rval", record.RValue);
                        cmd.Parameters.AddWithValue("@ival", record.IValue);
                        cmd.Parameters.AddWithValue("@unit", record.Unit);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// 按时间范围查询 (可选addr/unit)
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="address"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public List<DeviceHistoryRecord> QueryByTimeRange(DateTime start, DateTime end, byte? address = null, byte? unit = null)
        {
            // GetMonthRange yields the first day of every month from start to end, so only tables
            // that can hold matching rows are visited.
            var records = new List<DeviceHistoryRecord>();

            // 获取时间段内所有月份
            var monthRange = GetMonthRange(start, end);

            // One connection serves all month tables, and the lock is held until every table in
            // the range has been read.
            lock (_lock)
            {
                using (var conn = new SQLiteConnection("Data Source=" + _dbPath))
                {
                    conn.Open();

                    foreach (var monthDate in monthRange)
                    {
                        // Months with no table, never saved to or dropped by DeleteMonth, are
                        // skipped instead of raising a missing-table error.
                        var tableName = GetTableName(monthDate);

                        // 检查表是否存在
                        if (!TableExists(conn, tableName))
                            continue;

                        using (var cmd = conn.CreateCommand())
                        {
                            // The time filter is always present; address and unit conditions are
                            // appended only when supplied, and the matching parameters are added
                            // under the same HasValue checks below, keeping SQL text and
                            // parameters in step.
                            var conditions = new List<string>
                            {
                                "Timestamp BETWEEN @start AND @end"
                            };

                            if (address.HasValue) conditions.Add("Address = @addr");
                            if (unit.HasValue) conditions.Add("Unit = @unit");

                            // Rows are newest first within each table, but tables are visited
                            // oldest month first, so the list runs month by month ascending with
                            // descending times inside each month.
                            cmd.CommandText = $"SELECT Timestamp, Address, RValue, IValue, Unit FROM {tableName} WHERE {string.Join(" AND ", conditions)} ORDER BY Timestamp DESC";
                            // The bounds use the same round-trip format as the stored values, so
                            // BETWEEN compares them as text and includes both ends.
                            cmd.Parameters.AddWithValue("@start", start.ToString("o"));
                            cmd.Parameters.AddWithValue("@end", end.ToString("o"));
                            if (address.HasValue) cmd.Parameters.AddWithValue("@addr", address.Value);
                            if (unit.HasValue) cmd.Parameters.AddWithValue("@unit", unit.Value);

                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Columns are read by position in SELECT order; Address was
                                    // stored from a byte and is narrowed back with Convert.ToByte.
                                    records.Add(new DeviceHistoryRecord
                                    {
                                        Timestamp = DateTime.Parse(reader.GetString(0), null, System.Globalization.DateTimeStyles.RoundtripKind),
                                        Address = Convert.ToByte(reader.GetInt32(1)),
                                        RValue = reader.GetDouble(2),
                                        IValue = reader.GetDouble(3),
                                        Unit = reader.GetInt32(4)
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return records;
        }

        /// <summary>
        /// 按年月查询月份数据 (可选addr/unit)
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="address"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public List<DeviceHistoryRecord> QueryByTimeRangeByYearAndMonth(int year, int month, byte? address = null, byte? unit = null)
        {
            var start=new DateTime(year, month, 1);
            // end is one tick before the next month starts; e.g. month 12 gives the first of
            // January of year + 1 minus one tick, since AddMonths rolls the year over. A month
            // outside 1 to 12 makes the DateTime constructor throw.
            var end=new DateTime(year, month, 1).AddMonths(1).AddTicks(-1);
            return QueryByTimeRange(start, end, address, unit);
        }

        /// <summary>
        /// 获取指定时间范围内的所有月份日期 
        /// </summary>
        private List<DateTime> GetMonthRange(DateTime start, DateTime end)
        {
            var months = new List<DateTime>();
            // Both ends are cut back to the first of their month, so partial months are included;
            // e.g. 20 November to 5 February of the next year yields four entries, November
            // through February. If end falls in an earlier month than start, the list is empty and
            // callers read nothing.
            var current = new DateTime(start.Year, start.Month, 1);
            var last = new DateTime(end.Year, end.Month, 1);

            while (current <= last)
            {
                months.Add(current);
                current = current.AddMonths(1);
            }

            return months;
        }

        /// <summary>
        /// 检查表是否存在（独立方法，方便重用）
        /// </summary>
        private bool TableExists(SQLiteConnection conn, string tableName)
        {
            // Runs on the caller's already open connection; sqlite_master lists the database's
            // tables, and Read returns true only when a table with exactly this name exists.
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=@name";
                cmd.Parameters.AddWithValue("@name", tableName);
                using (var reader = cmd.ExecuteReader())
                {
                    return reader.Read();
                }
            }
        }

        /// <summary>
        /// 导出CSV
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="address"></param>
        public void ExportToCsv(string filePath, DateTime start, DateTime end, byte? address = null)
        {
            // No unit filter is passed, so rows of every unit are written, in the order
            // QueryByTimeRange returns.
            var records=QueryByTimeRange(start, end, address);

            using (var sw=new StreamWriter(filePath))
            {
                // Header and fields are written unquoted, in the same five-column order as the
                // table.
                sw.WriteLine("Timestamp,Address,RValue,IValue,Unit");
                foreach(var r in records)
                {
                    // Timestamps go out in round-trip form, matching the text stored in the
                    // database.
                    sw.WriteLine($"{r.Timestamp:o},{r.Address},{r.RValue},{r.IValue},{r.Unit}");
                }
            }
        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="records"></param>
        public void ExportToExcel(string filePath, List<DeviceHistoryRecord> records)
        {
            // The records list is written as given, not re-queried, so the caller decides filter
            // and order; the workbook is disposed by the using block after SaveAs.
            using (var workbook = new XLWorkbook())
            {
                var worksheet = workbook.Worksheets.Add("历史记录");

                // 表头
                worksheet.Cell(1, 1).Value = LanguageManager.GetString("FormHistory_Colums_Time");
                // Headers come from LanguageManager keys; columns 4 and 6 hold the unit of the
                // value column just before them.
                worksheet.Cell(1, 2).Value = LanguageManager.GetString("FormHistory_Colums_Addr");
                worksheet.Cell(1, 3).Value = LanguageManager.GetString("FormHistory_Colums_RValue");
                worksheet.Cell(1, 4).Value = LanguageManager.GetString("FormHistory_Colums_Unit");
                worksheet.Cell(1, 5).Value = LanguageManager.GetString("FormHistory_Colums_IValue");
                worksheet.Cell(1, 6).Value = LanguageManager.GetString("FormHistory_Colums_Unit");

                // 内容
                for (int i = 0; i < records.Count; i++)
                {
                    var r = records[i];
                    // List item i goes to sheet row i + 2 because row 1 holds the headers; the
                    // time is written as formatted text rather than as an Excel date value.
                    worksheet.Cell(i + 2, 1).Value = r.Timestamp.ToString("yyyy-MM-dd HH:mm:ss");
                    worksheet.Cell(i + 2, 2).Value = r.Address;
                    worksheet.Cell(i + 2, 3).Value = r.RValue;
                    // Column 4 is always the ohm sign for RValue.
                    worksheet.Cell(i + 2, 4).Value = "Ω";
                    worksheet.Cell(i + 2, 5).Value = r.IValue;
                    // Unit 0 is shown as mA and any other value as A.
                    worksheet.Cell(i + 2, 6).Value = r.Unit == 0 ? "mA" : "A";
                }

                // 自动调整列宽
                worksheet.Columns().AdjustToContents();

                // SaveAs writes the file at filePath.
                workbook.SaveAs(filePath);
            }
        }
        /// <summary>
        /// 按条件导出Excel
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="address"></param>
        public void ExportToExcelWithConditions(string filePath, DateTime start, DateTime end, byte? address = null)
        {
            // Like ExportToCsv, no unit filter is passed.
            var records = QueryByTimeRange(start, end, address);

            ExportToExcel(filePath, records);
        }

        /// <summary>
        /// 获取有数据的月份信息
        /// </summary>
        /// <param name="start">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <returns>返回有数据的月份（每月1日）集合</returns>
        public List<DateTime> GetMonthsWithData(DateTime start, DateTime end)
        {
            var monthsWithData = new List<DateTime>();

            // 获取时间段内所有月份
            var monthRange = GetMonthRange(start, end);

            lock (_lock)
            {
                using (var conn = new SQLiteConnection("Data Source=" + _dbPath))
                {
                    conn.Open();

                    foreach (var monthDate in monthRange)
                    {
                        var tableName = GetTableName(monthDate);

                        // 检查表是否存在
                        if (!TableExists(conn, tableName))
                            continue;

                        // A month counts as having data when its table exists; a table left empty,
                        // for example after DeleteDeviceDataInMonth removed every row, is still
                        // reported.
                        monthsWithData.Add(monthDate);
                    }
                }
            }

            return monthsWithData;
        }

        /// <summary>
        /// 获取有数据的月份信息
        /// </summary>
        /// <param name="start">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <returns></returns>
        public List<int> GetMonthsWithDataReturnNumber(DateTime start, DateTime end)
        {
            List<int> monthsWithData = new List<int>();

            // 获取时间段内所有月份
            var monthRange = GetMonthRange(start, end);

            lock (_lock)
            {
                using (var conn = new SQLiteConnection("Data Source=" + _dbPath))
                {
                    conn.Open();

                    foreach (var monthDate in monthRange)
                    {
                        var tableName = GetTableName(monthDate);

                        // 检查表是否存在
                        if (!TableExists(conn, tableName))
                            continue;

                        // Only the month number is kept, so a range crossing a year boundary can
                        // give out-of-order numbers, e.g. November to February yields 11, 12, 1,
                        // 2.
                        monthsWithData.Add(monthDate.Month);
                    }
                }
            }

            return monthsWithData;
        }

        /// <summary>
        /// 按年查询年度对应个月份有数据的集合，往年判断，
        /// </summary>
        /// <param name="year">年度</param>
        /// <returns>返回有数据的月份（每月1日）集合</returns>
        public List<DateTime> GetMonthsWithDataByYear(int year)
        {
            // GetMonthRange uses only year and month of the bounds, so 31 December at midnight
            // still covers all of December.
            return GetMonthsWithData(new DateTime(year, 1, 1), new DateTime(year, 12, 31));
        }

        /// <summary>
        /// 按年查询年度对应个月份有数据的集合，往年判断，
        /// </summary>
        /// <param name="year">年度</param>
        /// <returns>返回有数据的月份信息 </returns>
        public List<int> GetMonthsWithDataByYearReturnNumber(int year)
        {
            return GetMonthsWithDataReturnNumber(new DateTime(year, 1, 1), new DateTime(year, 12, 31));
        }

        /// <summary>
        /// 获取按时间范围取最近100条数据
        /// </summary>
        /// <param name="start">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="address">可选性地址</param>
        /// <param name="unit">可选单位</param>
        /// <returns>返回最近100条数据集合</returns>
        public List<DeviceHistoryRecord> GetTop100Records(DateTime start, DateTime end, byte? address = null, byte? unit = null)
        {
            var records = new List<DeviceHistoryRecord>();

            // 获取时间段内所有月份
            var monthsWithData = GetMonthsWithData(start, end);
            // The month list arrives oldest first; reversing it makes the newest month be read
            // first, so the most recent rows are collected before older months.
            monthsWithData.Reverse();

            lock (_lock)
            {
                using (var conn = new SQLiteConnection("Data Source=" + _dbPath))
                {
                    conn.Open();

                    // e.g. the newest month yields 60 rows and the month before yields 100: the
                    // loop stops at 160 and Take(100) keeps the 60 plus that earlier month's
                    // newest 40.
                    foreach (var monthDate in monthsWithData)
                    {
                        var tableName = GetTableName(monthDate);

                        using (var cmd = conn.CreateCommand())
                        {
                            var conditions = new List<string>
                            {
                                "Timestamp BETWEEN @start AND @end"
                            };

                            if (address.HasValue) conditions.Add("Address = @addr");
                            if (unit.HasValue) conditions.Add("Unit = @unit");

                            // Each table contributes at most 100 rows, newest first, so no month
                            // can add more than the final limit.
                            cmd.CommandText = $@"
                                SELECT Timestamp, Address, RValue, IValue, Unit
                                FROM {tableName}
                                WHERE {string.Join(" AND ", conditions)}
                                ORDER BY Timestamp DESC
                                LIMIT 100;";

                            cmd.Parameters.AddWithValue("@start", start.ToString("o"));
                            cmd.Parameters.AddWithValue("@end", end.ToString("o"));
                            if (address.HasValue) cmd.Parameters.AddWithValue("@addr", address.Value);
                            if (unit.HasValue) cmd.Parameters.AddWithValue("@unit", unit.Value);

                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    records.Add(new DeviceHistoryRecord
                                    {
                                        Timestamp = DateTime.Parse(reader.GetString(0), null, System.Globalization.DateTimeStyles.RoundtripKind),
                                        Address = Convert.ToByte(reader.GetInt32(1)),
                                        RValue = reader.GetDouble(2),
                                        IValue = reader.GetDouble(3),
                                        Unit = reader.GetInt32(4)
                                    });
                                }
                            }
                            //只要数据量已经 >= 100 条，就不再继续查询更早月份，避免多余数据
                            if (records.Count >= 100)
                                break; 
                        }
                    }
                }
            }

            // 最后取前100条
            return records
                .Take(100)
                .ToList();
        }

        /// <summary>
        /// 按年份获取前100调数据
        /// </summary>
        /// <param name="year">年度</param>
        /// <param name="address">可选性地址</param>
        /// <param name="unit">可选单位</param>
        /// <returns>返回100条数据</returns>
        public List<DeviceHistoryRecord> GetYearTop100Records(int year, byte? address = null, byte? unit = null)
        {
            var start = new DateTime(year, 1, 1);
            // 31 December plus one day minus one tick is the last instant of the year, so readings
            // late on 31 December still fall inside BETWEEN.
            var end = new DateTime(year,12, 31).AddTicks(TimeSpan.TicksPerDay - 1);
            return GetTop100Records(start, end, address, unit);
        }

        /// <summary>
        /// 根据月份删除年月数据
        /// </summary>
        /// <param name="month"></param>
        public void DeleteMonth(DateTime month)
        {
            // Any day in the month selects the same table.
            string table = GetTableName(month);
            lock (_lock)
            {
                using (var conn = new SQLiteConnection("Data Source=" + _dbPath))
                using (var cmd = conn.CreateCommand())
                {
                    conn.Open();
                    // The whole month table is dropped, rows and schema, and nothing happens if it
                    // is absent; the month then disappears from GetMonthsWithData.
                    cmd.CommandText = $"DROP TABLE IF EXISTS {table};";
                    cmd.ExecuteNonQuery();
                }
            }
            // The message is printed whether or not a table existed.
            Console.WriteLine($"数据表 {table} 已删除");
        }

        /// <summary>
        /// 根据年份和月份删除数据
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        public void DeleteDataByYearAndMonth(int year, int month)
        {
            // Day 1 only serves to build the table name.
            DeleteMonth(new DateTime(year, month, 1));
        }

        /// <summary>
        /// 删除指定月份内某个设备地址的数据
        /// </summary>
        /// <param name="month">月份（用于定位月表）</param>
        /// <param name="deviceAddress">设备地址（字节）</param>
        public void DeleteDeviceDataInMonth(DateTime month, byte deviceAddress)
        {
            string table = GetTableName(month);
            lock (_lock)
            {
                using (var conn = new SQLiteConnection($"Data Source={_dbPath}"))
                using (var cmd = conn.CreateCommand())
                {
                    conn.Open();
                    // The check uses the same open connection; a missing month table is reported
                    // and the method returns without error, the using blocks still disposing
                    // command and connection.
                    if (!TableExists(conn,table))
                    {
                        Console.WriteLine($"{table} 表不存在");
                        return;
                    }
                    cmd.CommandText = $"DELETE FROM {table} WHERE Address = @address;";
                    cmd.Parameters.AddWithValue("@address", deviceAddress);
                    // rows is the number of deleted rows; the table stays even if it becomes
                    // empty.
                    int rows = cmd.ExecuteNonQuery();
                    Console.WriteLine($"删除 {table} 表中地址为 {deviceAddress} 的记录共 {rows} 条");
                }
            }
        }
        /// <summary>
        /// 删除指定月份内某个设备地址的数据（通过年月数值）
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="deviceAddress"></param>
        public void DeleteDeviceDataInMonthNum(int year, int month, byte deviceAddress)
        {
            DeleteDeviceDataInMonth(new DateTime(year, month, 1), deviceAddress);
        }
    }
}
