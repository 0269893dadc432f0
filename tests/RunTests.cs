/*
 * Integration tests that each build a private Practice from the sample data plus rows of their
 * own, change settings in the copied config, run the program as a child process, and then check
 * what it printed or the Sesame rows it wrote. Every test holds its Practice in a using block, so
 * the folder is deleted even when an assert throws. One test listens as an SMTP server on the
 * loopback port 25 to catch the mail the program sends when a run fails.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SesameIntegrator.Tests
{
    /// <summary>Runs over the sample practice with a test's own settings and rows.</summary>
    public class RunTests
    {
        /// <summary>
        /// Quoted, so they drop straight into the SQL text as the account column of billing rows;
        /// the Accounts ids the program writes then begin with f1 and f2, which the assertions
        /// select on.
        /// </summary>
        private const string F1 = "'F1000000-0000-0000-0000-000000000000'";
        private const string F2 = "'F2000000-0000-0000-0000-000000000000'";

        [Fact]
        public void CutoffComesFromSettingsAndFallsBackTo24Months()
        {
            // Patient 100006's only activity is an appointment 500 days back, about 16 months:
            // outside a 6-month window but inside a 24-month one.
            string sql = "insert into patient (unid, first_name, last_name, status, delete_f, create_date) values (100006, 'Fay', 'Finn', 'Active', 0, '2021-01-01');"
                + "insert into appt values ('D9000000-0000-0000-0000-000000000000', 100006, 1, date('now', '-500 days'), '1900-01-01 09:00:00', '1900-01-01 09:29:00', 'M', 1, 1);";
            using (Practice practice = new Practice(sql))
            {
                // With 6 months, 100006 is left out and only the three sample patients are
                // written.
                practice.Setting("NumberMonthsOfLatestApptOrTransaction", "6");
                practice.Run();
                Assert.Equal(new[] { "100001", "100002", "100003" }, practice.Rows("select id from Patients order by id"));

                // A value that does not parse is reported with the default, and 24 months reaches
                // the 500-day-old appointment, so 100006 now appears alongside the others.
                practice.Setting("NumberMonthsOfLatestApptOrTransaction", "six");
                Assert.Contains("Will default to 24. Found: six", practice.Run());
                Assert.Equal(new[] { "100001", "100002", "100003", "100006" }, practice.Rows("select id from Patients order by id"));
            }
        }

        [Fact]
        public async Task FailedRunMailsSupport()
        {
            // A transaction type that is neither D nor C stops the run while the accounts are read.
            string sql = "insert into transaction_type values (9, 'Odd', 'X', 0, 0);"
                + "insert into billing values ('BBF00000-0000-0000-0000-000000000000', " + F1 + ", 100001, 9, date('now', '-1 days'), 5, 'Odd');";
            using (Practice practice = new Practice(sql))
            {
                // The listener must be up before Run, or the program's mail would find nothing on
                // port 25.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
                listener.Start();
                try
                {
                    // Accepting starts before the run and is awaited only afterwards, with a
                    // 10-second limit, so a mail that never comes fails the test instead of
                    // hanging it.
                    Task<string> mail = Receive(listener);
                    Assert.Contains("Invalid debit/credit: x", practice.Run());
                    string received = await mail.WaitAsync(TimeSpan.FromSeconds(10));
                    Assert.Contains("RCPT TO:<support@localhost>", received);
                    Assert.Contains("Subject: Sesame Integrator Failed", received);
                    // The failed run leaves Accounts with no rows.
                    Assert.Empty(practice.Rows("select * from Accounts"));
                }
                finally
                {
                    // Stopped in finally so the port is freed even when an assert throws.
                    listener.Stop();
                }
            }
        }

        /// <summary>Takes one mail over SMTP and returns the whole conversation from the client.</summary>
        private static async Task<string> Receive(TcpListener listener)
        {
            // Accepts exactly one client, so it can catch only one mail per listener.
            using (TcpClient client = await listener.AcceptTcpClientAsync())
            using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                StringBuilder received = new StringBuilder();
                // An SMTP client sends nothing until it has the server's 220 greeting.
                await writer.WriteLineAsync("220 localhost");
                bool data = false;
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    received.AppendLine(line);
                    // While in DATA, a line holding only a dot ends the message; it is appended
                    // before the break, so it is part of the returned text.
                    if (data && line == ".")
                        break;
                    if (!data)
                    {
                        // Before DATA, every command gets 250 OK and DATA itself gets 354. After
                        // DATA, the message lines get no reply until the closing dot.
                        data = line == "DATA";
                        await writer.WriteLineAsync(data ? "354 go ahead" : "250 OK");
                    }
                }
                // This 250 accepts the message so the client sees it as sent; anything the client
                // sends after that is not read.
                await writer.WriteLineAsync("250 OK");
                return received.ToString();
            }
        }

        [Fact]
        public void TestModeAddsTheFixedDateFilters()
        {
            // 100007 and party A6 were made before 2020; DA is before 2025-04-01.
            string sql = "insert into patient (unid, first_name, last_name, status, delete_f, create_date) values (100007, 'Gil', 'Gray', 'Active', 0, '2019-06-01');"
                + "insert into appt values ('D0000000-0000-0000-0000-000000000000', 100007, 1, date('now', '-10 days'), '1900-01-01 09:00:00', '1900-01-01 09:29:00', 'M', 1, 1),"
                + " ('DA000000-0000-0000-0000-000000000000', 100001, 1, '2025-03-01', '1900-01-01 09:00:00', '1900-01-01 09:29:00', 'M', 1, 1);"
                + "insert into resp_party values ('A6000000-0000-0000-0000-000000000000', null, '6 Fir St', 'Springfield', 'IL', '00003', '2019-02-01');"
                + "insert into resp_party_xref values ('B6000000-0000-0000-0000-000000000000', 'A6000000-0000-0000-0000-000000000000', 100001, 'Father', 2, 1, 0, null, null);"
                + "insert into spouse values ('A6000000-0000-0000-0000-000000000000', 1, 'Hal', 'Able', '1978-01-01');";
            // Each row is labelled with its kind and id prefix, and the union is sorted by that
            // label. One list then shows which of the chosen patients, appointments, parties and
            // accounts were written.
            const string Rows = "select 'patient ' || id from Patients where id in ('100001', '100007')"
                + " union all select 'appt ' || substr(id, 1, 2) from Appointments where id like 'd0%' or id like 'da%'"
                + " union all select 'party ' || substr(id, 1, 2) from Responsibles where id like 'a6%'"
                + " union all select 'account ' || substr(id, 1, 2) from Accounts where id like 'f1%' order by 1";
            using (Practice practice = new Practice(sql))
            {
                // 120 months is wide enough that the date cutoff drops none of the six rows, so
                // the first run shows them all.
                practice.Setting("NumberMonthsOfLatestApptOrTransaction", "120");
                practice.Run();
                Assert.Equal(new[] { "account f1", "appt d0", "appt da", "party a6", "patient 100001", "patient 100007" }, practice.Rows(Rows));

                // Test mode drops 100007 and party A6, made before 2020, and appointment DA, dated
                // before 2025-04-01. D0, though only 10 days old, goes too, being 100007's;
                // account F1 and patient 100001 stay.
                practice.Setting("test", "true");
                Assert.Contains("Test mode: True", practice.Run());
                Assert.Equal(new[] { "account f1", "patient 100001" }, practice.Rows(Rows));
            }
        }

        [Fact]
        public void PastDueAgeing()
        {
            // Two statements left (5 and 35 days ago): the slots past them fall back to 1/1/1990.
            // F1: a charge 200 days old lands in Over30. F2: a payment more than the charge it pays
            // leaves a credit in Over30, which the next charge cancels before it is aged.
            string sql = "delete from statement_control where stmt_date < date('now', '-40 days'); delete from billing;"
                + "insert into billing values ('BB100000-0000-0000-0000-000000000000', " + F1 + ", 100001, 1, date('now', '-200 days'), 100, 'Monthly fee'),"
                + " ('BB200000-0000-0000-0000-000000000000', " + F1 + ", 100001, 4, date('now', '-2 days'), 40, 'Charge'),"
                + " ('BB300000-0000-0000-0000-000000000000', " + F2 + ", 100002, 4, date('now', '-50 days'), 100, 'Charge'),"
                + " ('BB400000-0000-0000-0000-000000000000', " + F2 + ", 100002, 2, date('now', '-36 days'), -150, 'Payment'),"
                + " ('BB500000-0000-0000-0000-000000000000', " + F2 + ", 100002, 4, date('now', '-2 days'), 80, 'Charge');";
            using (Practice practice = new Practice(sql))
            {
                practice.Run();
                // For F1, the 40 from two days ago is current. The 100 from 200 days ago is older
                // than both statements, and with the slots past them at 1990 it stops in Over30,
                // not Over90. For F2, the 100 charge and the -150 payment are both older than both
                // statements, leaving -50 in Over30. The later 80 charge absorbs that credit,
                // giving 30 current and nothing past due.
                Assert.Equal(new[] { "f1|40|100|0|0", "f2|30|0|0|0" },
                    practice.Rows("select substr(id, 1, 2), currentDue, Over30, Over60, Over90 from Accounts order by 1"));
            }
        }
    }
}
