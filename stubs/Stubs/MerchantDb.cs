// The merchant database of the merchant stand-ins: a real SQLite database (Mono.Data.Sqlite on the system's
// libsqlite3), made afresh at first use in App_Data/merchant.db from the schema and seed
// rows of merchant-db.sql (embedded). Rows are read into the callers' model types by column name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace Stubs
{
    internal static class MerchantDb
    {
        static readonly Lazy<SqliteConnection> connection = new Lazy<SqliteConnection>(() =>
        {
            var path = Path.Combine(Path.GetDirectoryName(LogFile.Path), "merchant.db");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (File.Exists(path)) File.Delete(path);
            var db = new SqliteConnection("Data Source=" + path);
            db.Open();
            using (var stream = typeof(MerchantDb).Assembly.GetManifestResourceStream("Stubs.merchant-db.sql"))
            using (var command = new SqliteCommand(new StreamReader(stream).ReadToEnd(), db))
                command.ExecuteNonQuery();
            return db;
        });

        static SqliteCommand Command(string sql, object[] args)
        {
            var command = new SqliteCommand(sql, connection.Value);
            for (var i = 0; i < args.Length; i++) command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return command;
        }

        /// <summary>The rows of a query as objects of the type (columns set on the properties of the same name); values as @p0, @p1, ….</summary>
        public static IList Select(Type type, string sql, params object[] args)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            lock (connection)
                using (var command = Command(sql, args))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = Activator.CreateInstance(type);
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var property = type.GetProperty(reader.GetName(i));
                            if (property == null || reader.IsDBNull(i)) continue;
                            var target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                            var value = reader.GetValue(i);
                            property.SetValue(row, target.IsEnum ? Enum.ToObject(target, Convert.ToInt32(value)) : Convert.ChangeType(value, target, CultureInfo.InvariantCulture));
                        }
                        list.Add(row);
                    }
            return list;
        }

        public static List<T> Select<T>(string sql, params object[] args) => (List<T>)Select(typeof(T), sql, args);

        /// <summary>Runs a change; the number of rows it touched.</summary>
        public static int Execute(string sql, params object[] args)
        {
            lock (connection)
                using (var command = Command(sql, args))
                    return command.ExecuteNonQuery();
        }
    }
}
