/*
 * A class fixture runs the program once over the unchanged sample practice, after seeding the
 * Sesame database with one stale patient row. Each test then reads the rows that single run left.
 * xUnit builds SampleRun once and hands the same instance to every test, so the tests only read
 * from it; the one that reruns the program on it checks that the rows come out identical. Tests
 * that need other settings or data build a Practice of their own. Snapshot flattens a whole
 * database into text so two runs can be compared.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static SesameIntegrator.Tests.Practice;

namespace SesameIntegrator.Tests
{
    /// <summary>One run of the program over the sample practice, into a Sesame database with a stale row.</summary>
    public sealed class SampleRun : IDisposable
    {
        /// <summary>
        /// Built with no extra SQL, so it holds exactly the sample practice.
        /// </summary>
        public readonly Practice Practice = new Practice();
        public readonly string Output;

        public SampleRun()
        {
            // Patient 999999 exists before the run; since afterwards Patients holds only 100001 to
            // 100003, the run must empty the tables before it writes.
            Practice.Execute("sesame.db", "insert into Patients (id, lastname) values ('999999', 'Stale')");
            // What the run printed is kept so tests can check it without running the program
            // again.
            Output = Practice.Run();
        }

        public void Dispose()
        {
            Practice.Dispose();
        }
    }

    public class SampleRunTests : IClassFixture<SampleRun>
    {
        /// <summary>
        /// Lower-case, as the Responsibles ids come back from the Sesame database, so they compare
        /// as text with what the queries return.
        /// </summary>
        private const string A1 = "a1000000-0000-0000-0000-000000000000";
        private const string A3 = "a3000000-0000-0000-0000-000000000000";
        private readonly SampleRun _run;
        private readonly Practice _sesame;

        public SampleRunTests(SampleRun run)
        {
            _run = run;
            _sesame = run.Practice;
        }

        /// <summary>
        /// One line per row, prefixed by the table name, with tables in name order and rows ordered
        /// by their first real column. The ordering uses column 2 because column 1 is the
        /// table-name literal. For example, a Staff row comes out as "Staff|0| |Default|Ortho".
        /// </summary>
        private static string Snapshot(Practice sesame)
        {
            return string.Join("\n", sesame.Rows("select name from sqlite_master where type = 'table' order by name")
                .SelectMany(table => sesame.Rows("select '" + table + "', * from " + table + " order by 2")));
        }

        [Fact]
        public void FullRunEmptiesSesameAndCopiesTheRecentPractice()
        {
            // The log is read from the copied folder. Each of the three lines must appear,
            // prefixed by the machine name, both in what was printed and in the log.
            string log = File.ReadAllText(Path.Combine(_sesame.Folder, "SesameIntegrator.log"));
            foreach (string line in new[] { ": Sesame Integrator is starting!  Version # 1.0.0.0", ": Test mode: False", ": Sesame Integrator ended successfully" })
            {
                Assert.Contains(Environment.MachineName + line, _run.Output);
                Assert.Contains(Environment.MachineName + line, log);
            }
            // Every table is listed with its row count, so a table that gains or loses rows, or a
            // new table, fails here.
            Assert.Equal(new[] { "Accounts 2", "Addresses 8", "AppointmentProcedureLinks 5", "Appointments 5", "Emails 3",
                    "InsuranceContracts 1", "Ledgers 9", "Offices 3", "PatientEmailLinks 2", "PatientPhoneLinks 6",
                    "PatientResponsibleLinks 2", "Patients 3", "Phones 11", "Procedures 3", "Recalls 1",
                    "ResponsibleEmailLinks 1", "ResponsiblePhoneLinks 5", "Responsibles 2", "Staff 3" },
                _sesame.Rows("select name from sqlite_master where type = 'table' order by name")
                    .Select(table => table + " " + _sesame.Rows("select count(*) from " + table).Single()));

            // Running again over the same data must leave the same rows, not doubled ones and not
            // a different order.
            string first = Snapshot(_sesame);
            _sesame.Run();
            Assert.Equal(first, Snapshot(_sesame));

            // A day-first culture with a decimal comma writes the same dates and amounts.
            const string Cents = "update billing set amt = 35.5 where billing_id like 'BB8%';";
            // Two fresh practices share a changed amount, so that the decimal places of 35.5
            // actually appear in the output.
            using (Practice us = new Practice(Cents))
            using (Practice german = new Practice(Cents))
            {
                // LANG sets the child process's culture: US is month-first with a decimal point,
                // German is day-first with a decimal comma.
                us.Run("en_US.UTF-8");
                german.Run("de_DE.UTF-8");
                string american = Snapshot(us);
                // The 35.5 charge appears with a decimal point, and its running due is 320 + 35.5
                // = 355.5.
                Assert.Contains("|35.5|Broken bracket|C|355.5|", american);
                // Identical snapshots show that dates and amounts are written the same whatever
                // the culture.
                Assert.Equal(american, Snapshot(german));
            }
        }

        [Fact]
        public void PatientsOfTheRecentSetWithAddressPhonesEmailAndStatus()
        {
            // 100004 is not recent, 100005 is deleted and 5001 is under 100000.
            Assert.Equal(new[] { "100001|Alice|Able|2012-05-01|Active|100001", "100002|Bob|Baker|2010-02-11|Inactive|100002",
                    "100003|Carol|Cole|2013-09-30|Active|100003" },
                _sesame.Rows("select * from Patients order by id"));
            // Patient 100002's address is stored under the patient's id.
            Assert.Equal(new[] { "USA|IL|Springfield|1 O'Neil Rd|00003" },
                _sesame.Rows("select country, state, city, street, zipcode from Addresses where id = '100002'"));
            // Home 1, Work 2, Mobile 3 (the cell phone first in sort order), Other 0.
            Assert.Equal(new[] { "100001|0|555-0105", "100001|1|555-0101", "100001|2|555-0102", "100001|3|555-0104",
                    "100002|1|555-0201", "100003|3|555-0301" },
                _sesame.Rows("select l.patientid, l.phonetype, p.phonenumber from PatientPhoneLinks l join Phones p on p.id = l.phoneid order by 1, 2"));
            // Patient 100002 has no email, so only 100001 and 100003 are linked, each with type 1
            // and the owner's full name.
            Assert.Equal(new[] { "100001|alice@example.com|Alice Able|1", "100003|carol@example.com|Carol Cole|1" },
                _sesame.Rows("select l.patientid, e.email, e.ownername, l.Emailtype from PatientEmailLinks l join Emails e on e.id = l.emailid order by 1"));
        }

        [Fact]
        public void ResponsiblePartiesKeepOnlyLinksToTheRecentSet()
        {
            // A2's only patient is old; A4 has no spouse row; A1's link to the old 100004 is dropped.
            Assert.Equal(new[] { A1 + "|Ann|Able|1980-01-15|" + A1, A3 + "|Bea|Baker|1982-04-18|" + A3 },
                _sesame.Rows("select * from Responsibles order by id"));
            // Each of the two kept patients links to exactly one party.
            Assert.Equal(new[] { "100001|" + A1, "100002|" + A3 },
                _sesame.Rows("select PatientID, ResponsibleID from PatientResponsibleLinks order by 1"));
            // A3 has the same address text as its patient 100002, written again under the party's
            // id.
            Assert.Equal(new[] { "USA|IL|Springfield|1 O'Neil Rd|00003" },
                _sesame.Rows("select country, state, city, street, zipcode from Addresses where id = '" + A3 + "'"));
            // A3 has one phone, of type 1, the same number as patient 100002's home phone.
            Assert.Equal(new[] { "1|555-0201" },
                _sesame.Rows("select l.phonetype, p.phonenumber from ResponsiblePhoneLinks l join Phones p on p.id = l.phoneid where l.ResponsibleID = '" + A3 + "'"));
            // Of the kept parties, only A1 has an email.
            Assert.Equal(new[] { A1 + "|ann@example.com|Ann Able|1" },
                _sesame.Rows("select l.responsibleid, e.email, e.ownername, l.Emailtype from ResponsibleEmailLinks l join Emails e on e.id = l.emailid"));
        }

        [Fact]
        public void ThreeOfficesFromTheCompanyConfig()
        {
            // The three offices and their addresses come from the company config, with ids 1 to 3
            // in config order.
            Assert.Equal(new[] { "1|Sample Orthodontics - Main Office|USA|IL|Capital City|500 Main St|00000",
                    "2|Sample Orthodontics - North Office|USA|IL|Springfield|100 Example Ave. Suite 200|00001",
                    "3|Sample Orthodontics - West Office|USA|IL|Shelbyville|200 Sample Ct|00002" },
                _sesame.Rows("select o.id, o.officeName, a.country, a.state, a.city, a.street, a.zipcode from Offices o join Addresses a on a.id = o.AddressID order by 1"));
        }

        [Fact]
        public void EveryProcedure()
        {
            // Every procedure is copied regardless of the recency window, Lunch Block included.
            Assert.Equal(new[] { "1|1|Adjustment|30|0", "2|2|Consultation|60|0", "3|3|Lunch Block|45|0" },
                _sesame.Rows("select * from Procedures order by id"));
        }

        [Fact]
        public void PlaceholderStaffAndTheDoctors()
        {
            // Row 0 is the Default placeholder, ahead of the two doctors; the first-name column
            // holds a single space.
            Assert.Equal(new[] { "0| |Default|Ortho", "1| |Dr. Smith|Ortho", "2| |Dr. Jones|Ortho" },
                _sesame.Rows("select * from Staff order by id"));
        }

        [Fact]
        public void RecallsFollowNeedsRecallForTheRecentSetOnly()
        {
            // Each expected recall is its id, patient and a third column, followed by a date added
            // per case with Day.
            const string C1 = "c1000000-0000-0000-0000-000000000000|100003|1|";
            const string C2 = "c2000000-0000-0000-0000-000000000000|100001|2|";
            // With the sample settings, only C1 is written, dated 30 days ahead.
            Assert.Equal(new[] { C1 + Day(30) }, _sesame.Rows("select * from Recalls"));
            using (Practice needs = new Practice())
            {
                // With "needs", only C2 is written, dated 60 days ahead.
                needs.Setting("NeedsRecall", "needs");
                needs.Run();
                Assert.Equal(new[] { C2 + Day(60) }, needs.Rows("select * from Recalls"));
            }
            // Any other value takes both kinds; 100004's recall is old.
            using (Practice both = new Practice())
            {
                // Any other value writes both recalls; 100004's recall is missing because that
                // patient is not recent.
                both.Setting("NeedsRecall", "all");
                both.Run();
                Assert.Equal(new[] { C1 + Day(30), C2 + Day(60) }, both.Rows("select * from Recalls order by id"));
            }
        }

        [Fact]
        public void AppointmentsWithStatusNoshowDurationAndProcedure()
        {
            // D5 is on a reserved procedure, D6 is 100004's, D7 100005's.
            Assert.Equal(new[] { "d1|100001|1|1|" + Day(-30) + " 09:00:00|30|Made|0|1",
                    "d2|100001|2|1|" + Day(-60) + " 10:00:00|60|Broken|1|2",
                    "d3|100001|1|2|" + Day(14) + " 14:30:00|30|Future|0|1",
                    "d4|100001|1|1|" + Day(-90) + " 08:00:00|30||0|1",
                    "d8|5001|2|2|" + Day(-15) + " 11:00:00|60|Made|0|2" },
                _sesame.Rows("select substr(a.id, 1, 2), a.patientID, a.staffID, a.OfficeID, a.AppointmentDateTime, a.Duration, a.Status, a.Noshow, l.ProcedureID"
                    + " from Appointments a join AppointmentProcedureLinks l on l.AppointmentID = a.id order by 1"));
        }

        /// <summary>
        /// F1's payments of 120 and 60 (180 in all) clear b1's 100 and leave 20 of b2. The
        /// remaining charges age as follows: b7 and b8 (100 + 35) give currentDue 135, b5 gives
        /// Over30 100, b4 gives Over60 100, and b2's 20 gives Over90. Total 355 and Balance 2855
        /// equal b8's running due and balance. The NextPaymentDate column is a comparison: 1 when
        /// the date is one month after the statement five days ago, and empty for F2, which has no
        /// date.
        /// </summary>
        [Fact]
        public void AccountsWithInsurancePastDueBalanceAndNextPayment()
        {
            // F3, an insurance ledger without a policy, and F4 (old patient) and F5 (closed) are left out.
            // F1's charges are aged by the statements 5, 35, 65, 95 and 125 days ago, the oldest paid first.
            Assert.Equal(new[] { "f1|100001" + A1 + "||135|100|100|20|2855|355|1|110",
                    "f2|100002" + A3 + "|dd000000-0000-0000-0000-000000000000|50|0|0|0|50|50||" },
                _sesame.Rows("select substr(id, 1, 2), patientResponsibleLinkID, InsuranceContractID, currentDue, Over30, Over60, Over90, Balance, Total,"
                    + " NextPaymentDate = date('now', '-5 days', '+1 months'), NextPaymentAmount from Accounts order by 1"));
            // Only F2's contract is written, for patient 100002, under the dd id that F2's account
            // row points to.
            Assert.Equal(new[] { "dd000000-0000-0000-0000-000000000000|100002||Sample Dental Plan|1|1||||||" },
                _sesame.Rows("select * from InsuranceContracts"));
        }

        [Fact]
        public void LedgersWithTypeAndRunningDueAndBalance()
        {
            // The running due starts at the first amount and adds each one in date order: 100,
            // 200, 80 after the -120 payment, 180, 280, 220 after the -60 adjustment, 320 and 355.
            // The balance starts at 3000, falls only with the payment (P) and the adjustment (A),
            // and is unchanged by charges (C). F2's b9 starts its own running due of 50 and
            // balance of 2050.
            Assert.Equal(new[] { "b1|f1|" + Day(-130) + " 00:00:00|100|Monthly fee|C|100|3000",
                    "b2|f1|" + Day(-100) + " 00:00:00|100|Monthly fee|C|200|3000",
                    "b3|f1|" + Day(-90) + " 00:00:00|-120|Payment - thank you|P|80|2880",
                    "b4|f1|" + Day(-70) + " 00:00:00|100|Monthly fee|C|180|2880",
                    "b5|f1|" + Day(-40) + " 00:00:00|100|Monthly fee|C|280|2880",
                    "b6|f1|" + Day(-38) + " 00:00:00|-60|Courtesy adjustment|A|220|2820",
                    "b7|f1|" + Day(-10) + " 00:00:00|100|Monthly fee|C|320|2820",
                    "b8|f1|" + Day(-2) + " 00:00:00|35|Broken bracket|C|355|2855",
                    "b9|f2|" + Day(-20) + " 00:00:00|50|Records fee|C|50|2050" },
                _sesame.Rows("select substr(id, 2, 2), substr(accountID, 1, 2), LedgerDateTime, Amount, Description, LedgerType, Due, Balance from Ledgers order by 1"));
        }
    }
}
