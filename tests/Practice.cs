using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

namespace SesameIntegrator.Tests
{
    /// <summary>
    /// A folder of its own with a copy of the built program and its settings, and the two
    /// databases made from stubs/: the sample practice, with a test's own SQL run after it.
    /// </summary>
    public sealed class Practice : IDisposable
    {
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sesame-test-" + Guid.NewGuid().ToString("N"));

        public Practice(string orthoMasterSql = "")
        {
            // The program's build folder matches this one: src/bin/<configuration>/net10.0.
            string program = Path.Combine(Root, "src", Path.GetRelativePath(Path.Combine(Root, "tests"), AppContext.BaseDirectory));
            foreach (string file in Directory.GetFiles(program, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Folder, Path.GetRelativePath(program, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Execute("orthomaster.db", File.ReadAllText(Path.Combine(Root, "stubs", "orthomaster.sql")) + orthoMasterSql);
            Execute("sesame.db", File.ReadAllText(Path.Combine(Root, "stubs", "sesame.sql")));
        }

        public void Setting(string key, string value)
        {
            string config = Path.Combine(Folder, "SesameIntegrator.dll.config");
            XDocument doc = XDocument.Load(config);
            doc.Descendants("add").Single(a => (string)a.Attribute("key") == key).SetAttributeValue("value", value);
            doc.Save(config);
        }

        /// <summary>Starts the program as a user does, in the culture that lang names when given, and returns what it printed.</summary>
        public string Run(string lang = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "SesameIntegrator.dll")
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if (lang != null)
            {
                start.Environment.Remove("LC_ALL");
                start.Environment["LANG"] = lang;
            }
            using (Process process = Process.Start(start))
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }

        public void Execute(string database, string sql)
        {
            using (SqliteConnection conn = Open(database))
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The rows a query of the Sesame database gives, each as its values joined by |.</summary>
        public List<string> Rows(string sql)
        {
            List<string> rows = new List<string>();
            using (SqliteConnection conn = Open("sesame.db"))
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                    rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount)
                        .Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))));
            }
            return rows;
        }

        /// <summary>The date offset days from today, as the databases store it.</summary>
        public static string Day(int offset)
        {
            return DateTime.UtcNow.Date.AddDays(offset).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private SqliteConnection Open(string database)
        {
            SqliteConnection conn = new SqliteConnection("Pooling=False;Data Source=" + Path.Combine(Folder, database));
            conn.Open();
            return conn;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
