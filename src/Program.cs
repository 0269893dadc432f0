/*
 * Runs one full copy from OrthoDL into SesameDL. The target is cleaned first, then a set of
 * patient IDs is chosen using a cutoff some months back. Patients, responsible parties, offices,
 * procedures, staff, recalls, appointments, contracts and ledger entries are then read and
 * inserted in that order. The patient ID set is the filter every stage shares: most lists are
 * pruned here against it, while appointments and contracts receive it as an argument. One
 * stopwatch times the whole run and a second times each bulk insert. Any exception ends the run
 * and is logged and emailed to support.
 */
using SesameIntegrator.DataLayer;
using SesameIntegrator.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace SesameIntegrator
{
    internal class Program
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Program));
        static void Main(string[] args)
        {
            try
            {
                AppLogger.Debug(log, "Sesame Integrator is starting!  Version # " + Assembly.GetExecutingAssembly().GetName().Version);
                Stopwatch watch = new Stopwatch();
                watch.Start();
                Stopwatch elapsedWatch = new Stopwatch();
                OrthoDL orthoDL = new OrthoDL();
                SesameDL sesameDL = new SesameDL();
                // Called before any read or insert; the next log line reports the Sesame DB as
                // cleaned.
                sesameDL.Clean();
                AppLogger.Debug(log, "Sesame DB is cleaned");

                string appKeyValue = Common.GetAppKey("NumberMonthsOfLatestApptOrTransaction");
                // A missing key comes back empty from GetAppKey and fails TryParse, so it also
                // falls back to 24 and logs an error. A negative value does parse and puts the
                // cutoff in the future.
                if (!int.TryParse(appKeyValue, out int numberOfMonths))
                {
                    AppLogger.Error(log, "Invalid number of months in configuration file. Was not numeric. Will default to 24. Found: " + appKeyValue);
                    numberOfMonths = 24;
                }
                // Negating the count turns it into a step back from today, e.g. 24 gives the date
                // two years before today at midnight.
                DateTime compareDate = DateTime.Today.AddMonths(numberOfMonths * -1);
                AppLogger.Debug(log, "Cutoff Date: " + compareDate.ToString("MM/dd/yyyy") + " for " + numberOfMonths + " months.");
                HashSet<int> patientIds = orthoDL.GetPatientsForDownload(compareDate);

                // Patient
                List<PatientDTO> patients = orthoDL.GetPatients();
                // Walks backwards so RemoveAt never shifts an element that is still to be visited;
                // a forward loop would skip the item after each removal. The HashSet keeps each
                // lookup constant time.
                for (int k = patients.Count - 1; k >= 0; k--)
                {
                    if (!patientIds.Contains(patients[k].PatientID))
                    {
                        patients.RemoveAt(k);
                    }
                }
                AppLogger.Debug(log, string.Format("Retrieved {0} patients for upload", patients.Count));
                elapsedWatch.Start();
                // The inserted count comes from the data layer and can differ from patients.Count,
                // so both numbers are logged.
                int count = sesameDL.InsertAllPatients(patients);
                // Elapsed milliseconds become seconds as a decimal and print with one decimal
                // place, e.g. 12345 ms shows as 12.3.
                AppLogger.Debug(log, string.Format("Inserted {0} patients for upload in {1:n1} seconds", count, new decimal(elapsedWatch.ElapsedMilliseconds) / 1000));
                // Reset stops and zeroes the stopwatch, so the next stage's timing starts from 0.
                elapsedWatch.Reset();

                // RespParty
                List<RespPartyDTO> respParties = orthoDL.GetRespParty();
                for (int k = respParties.Count - 1; k >= 0; k--)
                {
                    // The inner loop drops each link to a patient outside the set, and the party
                    // is removed only once no links remain. For example, links to patients 5 and 9
                    // with only 9 in the set keep the party with one link.
                    for (int j = respParties[k].Rpx.Count - 1; j >= 0; j--)
                    {
                        if (!patientIds.Contains(respParties[k].Rpx[j].PatientID))
                        {
                            respParties[k].Rpx.RemoveAt(j);
                        }
                    }
                    if (respParties[k].Rpx.Count == 0)
                    {
                        respParties.RemoveAt(k);
                    }
                }
                AppLogger.Debug(log, string.Format("Retrieved {0} resp parties for upload", respParties.Count));
                elapsedWatch.Start();
                count = sesameDL.InsertAllRespParty(respParties);
                AppLogger.Debug(log, string.Format("Inserted {0} resp parties for upload in {1:n1} seconds", count, new decimal(elapsedWatch.ElapsedMilliseconds) / 1000));
                elapsedWatch.Reset();

                // Company
                OfficeDTO office = orthoDL.GetCompany();
                // One OfficeDTO instance is reused for all three inserts. Office 1 keeps the
                // phone, website and address read by GetCompany. Offices 2 and 3 overwrite phone
                // and address, while Website carries over to all three.
                office.OfficeID = 1;
                office.Name = "Sample Orthodontics - Main Office";
                sesameDL.InsertCompany(office);
                office.OfficeID = 2;
                office.Name = "Sample Orthodontics - North Office";
                office.Phone = "555-010-0100";
                office.Address.Street = "100 Example Ave. Suite 200";
                office.Address.City = "Springfield";
                office.Address.State = "IL";
                office.Address.ZipCode = "00001";
                sesameDL.InsertCompany(office);

                office.OfficeID = 3;
                office.Name = "Sample Orthodontics - West Office";
                office.Phone = "555-010-0200";
                office.Address.Street = "200 Sample Ct";
                office.Address.City = "Shelbyville";
                office.Address.State = "IL";
                office.Address.ZipCode = "00002";
                sesameDL.InsertCompany(office);

                // Fixed at 3 because exactly three InsertCompany calls run above; this count does
                // not come from the data layer.
                count = 3;
                AppLogger.Debug(log, "Inserted " + count + " offices for upload");

                // Procedures
                List<ProcDTO> procedures = orthoDL.GetProcedures();
                AppLogger.Debug(log, string.Format("Retrieved {0} procedures for upload", procedures.Count));
                foreach (ProcDTO proc in procedures)
                {
                    sesameDL.InsertProcedures(proc);
                }
                AppLogger.Debug(log, string.Format("Inserted {0} procedures for upload", procedures.Count));

                // Staff
                List<StaffDTO> drs = orthoDL.GetStaff("1");
                // A placeholder staff row with ID 0 and last name "Default" is inserted before the
                // doctors. The logged total is drs.Count, so it leaves this row out.
                StaffDTO dummyStaff = new StaffDTO();
                dummyStaff.StaffID = 0;
                dummyStaff.LastName = "Default";
                sesameDL.InsertStaff(dummyStaff);
                foreach (StaffDTO s in drs)
                {
                    sesameDL.InsertStaff(s);
                }

                AppLogger.Debug(log, string.Format("Inserted {0} doctors for upload", drs.Count));

                // Recalls
                List<RecallDTO> recalls = orthoDL.GetRecalls();
                // Uses the same backward pruning as for patients and keeps only recalls for
                // patients in the download set.
                for (int z = recalls.Count - 1; z >= 0; z--)
                {
                    if (!patientIds.Contains(recalls[z].PatientID))
                        recalls.RemoveAt(z);
                }
                AppLogger.Debug(log, string.Format("Retrieved {0} recalls for upload", recalls.Count));
                elapsedWatch.Start();
                count = sesameDL.InsertAllRecalls(recalls);
                AppLogger.Debug(log, string.Format("Inserted {0} recalls for upload in {1:n1} seconds", count, new decimal(elapsedWatch.ElapsedMilliseconds) / 1000));
                elapsedWatch.Reset();

                // Appointments
                List<AppointmentDTO> appts = orthoDL.GetAppointments(patientIds);
                // GetAppointments receives patientIds, so no local pruning follows here.
                AppLogger.Debug(log, string.Format("Retrieved {0} appointments for upload", appts.Count));
                elapsedWatch.Start();
                count = sesameDL.InsertAllAppointment(appts);
                AppLogger.Debug(log, string.Format("Inserted {0} appointments for upload in {1:n1} seconds", count, new decimal(elapsedWatch.ElapsedMilliseconds) / 1000));
                elapsedWatch.Reset();

                // Contracts
                List<ContractRespPartyDTO> accounts = orthoDL.GetAccounts(patientIds);
                AppLogger.Debug(log, string.Format("Retrieved {0} contracts for upload", accounts.Count));
                elapsedWatch.Start();
                count = sesameDL.InsertAllAccounts(accounts);
                AppLogger.Debug(log, string.Format("Inserted {0} contracts for upload in {1:n1} seconds", count, new decimal(elapsedWatch.ElapsedMilliseconds) / 1000));

                // Billings
                elapsedWatch.Reset();
                elapsedWatch.Start();
                // Ledgers are inserted from the same accounts list as the contracts, after them,
                // and nothing is read again from OrthoDL.
                count = sesameDL.InsertAllLedgers(accounts);
                AppLogger.Debug(log, string.Format("Inserted {0} billing transactions for upload in {1:n1} seconds", count, new decimal(elapsedWatch.ElapsedMilliseconds) / 1000));
                elapsedWatch.Reset();

                // Total minutes are milliseconds divided by 60000, e.g. 90000 ms prints as 1.5.
                // The value is logged before Stop, which only ends the timing.
                AppLogger.Debug(log, string.Format("Sesame Integrator ended successfully in {0:n1} minutes", new decimal(watch.ElapsedMilliseconds) / 60000));
                watch.Stop();
                AppLogger.Debug(log, "***********************************************************************************************");
            }
            catch (Exception ex)
            {
                // The exception is written at Debug level, then mailed. The mail body holds the
                // local time and ex.ToString(), which includes inner exceptions and the stack
                // trace.
                AppLogger.Debug(log, ex);
                string fromEmail = "support@vendor.example";
                // The recipient and SMTP host come from appSettings. This call runs inside the
                // catch, so any exception it throws propagates out of Main.
                Common.SendEmail(Common.GetAppKey("supportEmail")
                    , "Sesame Integrator Failed"
                    , "Sesame Integrator failed on " + DateTime.Now.ToString("MM/dd/yyyy HH:mm") + "\r\n\r\n" + ex.ToString()
                    , fromEmail
                    , Common.GetAppKey("smtpClient"));
            }
        }
    }
}
