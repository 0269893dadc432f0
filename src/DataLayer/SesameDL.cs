/*
 * Copies lists of source DTOs into an Access-style database over OLE DB, using the "Sesame"
 * connection string and writing each insert as literal SQL text. Clean empties the target tables
 * first. The Insert methods then write offices, procedures, staff, patients, responsible parties,
 * recalls, appointments, accounts and ledgers. Row keys are built from source IDs, so later rows
 * can name earlier ones. For example, Accounts.patientResponsibleLinkID is built the same way as
 * the PatientResponsibleLinks id. The SqlAccessValue helpers turn empty or sentinel values into
 * the Null keyword and double single quotes. The bulk methods count records and commit at fixed
 * intervals, logging progress through AppLogger.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using SesameIntegrator.DataTransferObjects;
using log4net;
using System.Configuration;
using System.Globalization;

namespace SesameIntegrator.DataLayer
{
    /// <summary>
    /// Opens every connection through its own private GetConnection rather than through anything
    /// from BaseDL. The bulk InsertAll methods return how many records they processed.
    /// </summary>
    class SesameDL : BaseDL
    {
        /// <summary>
        /// One logger is shared by all instances and passed to AppLogger for both progress debug
        /// lines and error entries.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(SesameDL));

        // to start the transfer, clean the existing data content
        public void Clean()
        {
            // One connection serves all nineteen deletes. No transaction is opened, so each delete
            // takes effect as it runs. If a delete fails partway, the tables already deleted stay
            // empty. Because keys are derived from source IDs, running the inserts a second time
            // without Clean produces the same ids again.
            using (OleDbConnection conn = GetConnection("Sesame"))
            {
                using (OleDbCommand cmd = new OleDbCommand("delete from Recalls", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                // Ledgers is cleared before Accounts and Accounts before InsuranceContracts. This
                // follows the references the inserts create: Ledgers.accountID names an account,
                // and Accounts.InsuranceContractID names a contract.
                using (OleDbCommand cmd = new OleDbCommand("delete from Ledgers", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from Accounts", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from InsuranceContracts", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from AppointmentProcedureLinks", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from Appointments", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from Staff", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from Procedures", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from Offices", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from ResponsiblePhoneLinks", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from ResponsibleEmailLinks", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from PatientResponsibleLinks", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from Responsibles", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from PatientPhoneLinks", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from PatientEmailLinks", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                // Addresses holds rows for patients, responsible parties and offices alike,
                // because each of those inserts keys its address by its owner's ID.
                using (OleDbCommand cmd = new OleDbCommand("delete from Addresses", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from Phones", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from Emails", conn))
                {
                    cmd.ExecuteNonQuery();
                }
                using (OleDbCommand cmd = new OleDbCommand("delete from Patients", conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }




        // transfer patients
        // commits and begins a new transaction every 100 records
        internal int InsertAllPatients(List<PatientDTO> lstPatients)
        {
            // Counts only patients that pass the ID filter, so the returned number excludes
            // skipped records.
            int iCount = 0;
            using (OleDbConnection conn = GetConnection("Sesame"))
            {
                // The transaction is passed into InsertPatient, so that patient's address,
                // patient, phone and email rows run under the current batch. With 250 eligible
                // patients, commits happen after the 100th and the 200th, and the final Commit
                // covers the last 50.
                OleDbTransaction trans = conn.BeginTransaction();

                foreach (PatientDTO pat in lstPatients)
                {
                    // don't transfer anyone with an id < 100,000
                    if (pat.PatientID < 100000)
                    {
                        continue;
                    }
                    iCount++;

                    InsertPatient(pat, conn, trans);

                    if (iCount % 100 == 0)
                    {
                        trans.Commit();
                        trans = conn.BeginTransaction();
                        // Progress is logged only at batch boundaries that are also multiples of
                        // 1000, which means every tenth commit.
                        if (iCount % 1000 == 0)
                        {
                            AppLogger.Debug(log, "Patients in progress: " + iCount.ToString() + " inserts");
                        }
                    }
                }

                // Commits the last, partial batch. It also runs when the list is empty or every ID
                // was skipped, and then commits an empty transaction.
                trans.Commit();

            }

            return iCount;
        }

        private void InsertPatient(PatientDTO pat, OleDbConnection conn, OleDbTransaction trans)
        {
            // The patient ID text is also the address key. The address row is written first, so
            // the AddressID on the patient row names an address that already exists.
            string patIDString = pat.PatientID.ToString();

            // Country and ZipCode are put inside literal quotes with only quote doubling, so an
            // empty value becomes '' rather than Null. State and City become Null when empty.
            // Street becomes a single space when empty.
            using (OleDbCommand cmd = new OleDbCommand(string.Format(
                "insert into addresses (id, country, state, city, street, zipcode) values ('{0}','{1}',{2},{3},{4},'{5}')",
                    patIDString,
                    embeddedQuotes(pat.Address.Country),
                    SqlAccessValue(pat.Address.State),
                    SqlAccessValue(pat.Address.City),
                    SqlAccessRequiredValue(pat.Address.Street),
                    embeddedQuotes(pat.Address.ZipCode))
                , conn, trans))
            {
                cmd.ExecuteNonQuery();
            }

            

            // Status always goes in quoted as 'Active' or 'Inactive', because ConvertPatientStatus
            // never returns an empty string. FirstName, LastName and BirthDate become Null when
            // empty or DateTime.MinValue.
            using (OleDbCommand cmd = new OleDbCommand(string.Format(
                "insert into patients (id, firstname, lastname, birthdate, status, AddressID) values ('{0}',{1},{2},{3},{4}, '{5}')",
                    pat.PatientID.ToString(),
                    SqlAccessValue(pat.FirstName),
                    SqlAccessValue(pat.LastName),
                    SqlAccessValue(pat.BirthDate),
                    SqlAccessValue(ConvertPatientStatus(pat.Status)),
                    patIDString ), conn, trans))
            {
                cmd.ExecuteNonQuery();
            }
            // Phone type codes are Home 1, Work 2, Mobile 3 and Other 0. Each number property must
            // be non-null because its Length is read. An empty number writes nothing.
            InsertPatientPhone(pat.PatientID, pat.Phone.Home, "1", conn, trans);
            InsertPatientPhone(pat.PatientID, pat.Phone.Work, "2", conn, trans);
            InsertPatientPhone(pat.PatientID, pat.Phone.Mobile, "3", conn, trans);
            InsertPatientPhone(pat.PatientID, pat.Phone.Other, "0", conn, trans);

            // Email must not be null, since its Length is read. An empty email writes neither the
            // email row nor its link.
            if(pat.Email.Length > 0)
            {
                string emailType = "1";
                // For patient 123456 the email row id is "123456Email". The link row below refers
                // to that key and always uses Emailtype 1.
                string e_key = pat.PatientID.ToString() + "Email";
                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into EMails (id, email, ownername) values ('{0}',{1}, {2})",
                        e_key,
                        SqlAccessValue(pat.Email),
                        SqlAccessValue(pat.FullName)
                        )
                    , conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into PatientEmailLinks (id, patientid, emailid, Emailtype) values ('{0}','{1}', '{2}', {3})",
                        pat.PatientID.ToString() + "PatPhoneLinkID" + emailType,    
                        pat.PatientID.ToString(),
                        e_key,
                        byte.Parse(emailType))
                    , conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }



        /// <summary>
        /// Maps a sex code without regard to case: "m" gives "1" and "f" gives "2". Anything else
        /// gives the text Null, which acts as the SQL null keyword when placed unquoted. sex must
        /// be non-null because ToLower is called on it.
        /// </summary>
        private string ConvertPatientSex(string sex)
        {
            switch(sex.ToLower())
            {
                case "m":
                    return "1";
                case "f":
                    return "2";
                default:
                    return "Null";
            }
        }

        /// <summary>
        /// Lower-cases status before matching, so "Dismissed" and "DISMISSED" both give "Inactive".
        /// Any status outside the seven listed, including an empty one, gives "Active". status must
        /// be non-null.
        /// </summary>
        private string ConvertPatientStatus(string status)
        {
            string strStatStr = status.ToLower();

            string inactiveStatus;
            switch(strStatStr)
            {
                case "completed":
                case "inactive":
                case "emergency visit":
                case "no treatment":
                case "dismissed":
                case "transferred":
                case "storage":
                    inactiveStatus = "Inactive";
                    break;

                default:
                    inactiveStatus = "Active";
                    break;
            }

            return inactiveStatus;
        }

        /// <summary>
        /// Writes a phone row and a link row for one number. Only an empty string is skipped here;
        /// a number made only of spaces is still written. InsertRespPartyPhone, by contrast, trims
        /// first.
        /// </summary>
        private void InsertPatientPhone(int patientID, string phoneNumber, string phoneType, OleDbConnection conn, OleDbTransaction trans)
        {
            if (phoneNumber.Length > 0)
            {
                // For patient 123456 and type "3", the phone key is "123456PhoneID3" and the link
                // id is "123456PatPhoneLinkID3". Each patient uses each type code once, so these
                // keys differ per patient and per type.
                string phoneKey = patientID.ToString() + "PhoneID" + phoneType;
                // insert into phones
                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into Phones (id, phonenumber) values ('{0}',{1})",
                        phoneKey,
                        SqlAccessValue(phoneNumber)
                        )
                    , conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }

                // insert into link table
                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into PatientPhoneLinks (id, patientid, phoneid, phonetype) values ('{0}','{1}', '{2}', {3})",
                        patientID.ToString() + "PatPhoneLinkID" + phoneType,
                        patientID.ToString(),
                        phoneKey,
                        byte.Parse(phoneType))
                    , conn, trans))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Counts every responsible party, with no ID filter. It commits and restarts the
        /// transaction every 25 records and logs progress at multiples of 1000.
        /// </summary>
        internal int InsertAllRespParty(List<RespPartyDTO> lstRps)
        {
            int iCount = 0;
            using (OleDbConnection conn = GetConnection("Sesame"))
            {
                OleDbTransaction trans = conn.BeginTransaction();

                foreach (RespPartyDTO rp in lstRps)
                {
                    iCount ++;

                    // InsertRespParty receives neither conn nor trans. It opens its own connection
                    // for each party.
                    InsertRespParty(rp);

                    if (iCount % 25 == 0)
                    {
                        trans.Commit();
                        trans = conn.BeginTransaction();
                        if (iCount % 1000 == 0)
                        {
                            AppLogger.Debug(log, "RespParty in progress: " + iCount.ToString() + " inserts");
                        }
                    }
                }

                // Commits whatever remains after the last full batch of 25, or an empty
                // transaction when the list is empty.
                trans.Commit();
            }

            return iCount;
        }

        /// <summary>
        /// Writes one party's address, responsible row, up to four phones, one email and its
        /// patient links. All of these go through a connection this method opens and disposes
        /// itself, with no transaction.
        /// </summary>
        private void InsertRespParty(RespPartyDTO rp)
        {
            using (OleDbConnection conn = GetConnection("Sesame"))
            {
                // The party's Guid text is both the address id and the responsible row's
                // AddressID.
                string rpIDString = rp.RespPartyID.ToString();
                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into addresses (id, country, state, city, street, zipcode) values ('{0}','{1}',{2},{3},{4},'{5}')",
                        rpIDString,
                        embeddedQuotes(rp.Address.Country),
                        SqlAccessValue(rp.Address.State),
                        SqlAccessValue(rp.Address.City),
                        SqlAccessRequiredValue(rp.Address.Street),
                        embeddedQuotes(rp.Address.ZipCode))
                    , conn))
                {
                    cmd.ExecuteNonQuery();
                }

                // FirstName becomes a single space when empty, while LastName becomes Null.
                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into responsibles (id, firstname, lastname, birthdate, AddressID) values ('{0}',{1},{2},{3}, '{4}')",
                        rp.RespPartyID.ToString(),
                        SqlAccessRequiredValue(rp.FirstName),
                        SqlAccessValue(rp.LastName),
                        SqlAccessValue(rp.BirthDate),
                        rpIDString), conn))
                {
                    cmd.ExecuteNonQuery();
                }

                InsertRespPartyPhone(conn, rp.RespPartyID, rp.Phone.Home, "1");
                InsertRespPartyPhone(conn, rp.RespPartyID, rp.Phone.Work, "2");
                InsertRespPartyPhone(conn, rp.RespPartyID, rp.Phone.Mobile, "3");
                InsertRespPartyPhone(conn, rp.RespPartyID, rp.Phone.Other, "0");

                if (rp.Email.Length > 0)
                {
                    string emailType = "1";
                    // The key is the Guid text followed by "Email1". That same key serves as the
                    // ResponsibleEmailLinks id and as its emailid.
                    string e_key = rp.RespPartyID.ToString() + "Email" + emailType;
                    using (OleDbCommand cmd = new OleDbCommand(string.Format(
                        "insert into EMails (id, email, ownername) values ('{0}',{1}, {2})",
                            e_key,
                            SqlAccessValue(rp.Email),
                            SqlAccessValue(rp.FullName)
                            )
                        , conn))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    using (OleDbCommand cmd = new OleDbCommand(string.Format(
                        "insert into ResponsibleEmailLinks (id, responsibleid, emailid, Emailtype) values ('{0}','{1}', '{2}', {3})",
                            e_key,
                            rp.RespPartyID.ToString(),
                            e_key,
                            byte.Parse(emailType))
                        , conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }


                // Rpx must be non-null, and each entry writes one link row. The id is the patient
                // ID text followed by the party's Guid text. InsertAccount builds the same
                // concatenation for Accounts.patientResponsibleLinkID, so the two formats must
                // stay the same.
                foreach (RespPartyXrefDTO rpx in rp.Rpx)
                {
                    using (OleDbCommand cmd = new OleDbCommand(string.Format(
                        "insert into PatientResponsibleLinks (id, PatientID, ResponsibleID) values ('{0}', '{1}', '{2}')",
                            rpx.PatientID.ToString() + rp.RespPartyID.ToString(),
                            rpx.PatientID,
                            rp.RespPartyID.ToString()
                            )
                        , conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Trims only for the emptiness check, so a number made only of spaces is skipped. A
        /// non-empty number is stored untrimmed.
        /// </summary>
        private void InsertRespPartyPhone(OleDbConnection conn, Guid rpID, string phoneNumber, string phoneType)
        {
            if (phoneNumber.Trim().Length > 0)
            {
                // Keys follow the patient pattern with the Guid text. Type "2" gives phone key
                // "<guid>PhoneID2" and link id "<guid>RPPhoneLinkID2".
                string phoneKey = rpID.ToString() + "PhoneID" + phoneType;
                // insert into phones
                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into Phones (id, phonenumber) values ('{0}',{1})",
                        phoneKey,
                        SqlAccessValue(phoneNumber)
                        )
                    , conn))
                {
                    cmd.ExecuteNonQuery();
                }

                // insert into link table
                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into ResponsiblePhoneLinks (id, ResponsibleID, phoneid, phonetype) values ('{0}','{1}', '{2}', {3})",
                        rpID.ToString() + "RPPhoneLinkID" + phoneType,
                        rpID.ToString(),
                        phoneKey,
                        byte.Parse(phoneType))
                    , conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes one office through its own connection. The OfficeID text keys the address row and
        /// is repeated as Offices.id and Offices.AddressID. Name becomes Null when empty.
        /// </summary>
        internal void InsertCompany(OfficeDTO office)
        {
            using (OleDbConnection conn = GetConnection("Sesame"))
            {
                string addKey = office.OfficeID.ToString();
                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into addresses (id, country, state, city, street, zipcode) values ('{0}','{1}',{2},{3},{4},'{5}')",
                        addKey,
                        embeddedQuotes(office.Address.Country),
                        SqlAccessValue(office.Address.State),
                        SqlAccessValue(office.Address.City),
                        SqlAccessRequiredValue(office.Address.Street),
                        embeddedQuotes(office.Address.ZipCode))
                    , conn))
                {
                    cmd.ExecuteNonQuery();
                }


                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into Offices (id, officeName, AddressID) values ('{0}',{1},'{2}')",
                        office.OfficeID.ToString(),
                        SqlAccessValue(office.Name),
                        addKey), conn))
                {
                    cmd.ExecuteNonQuery();
                } 
            }

            return;
        }



        /// <summary>
        /// The ProcID text fills both id and ProcedureCode, and Amount is always 0. Duration is
        /// placed unquoted, as string.Format renders it.
        /// </summary>
        internal void InsertProcedures(ProcDTO proc)
        {
            using (OleDbConnection conn = GetConnection("Sesame"))
            {
                using (OleDbCommand cmd = new OleDbCommand(string.Format(
                    "insert into Procedures (id, ProcedureCode, Description, Duration, Amount) values ('{0}','{1}',{2}, {3}, 0)",
                        proc.ProcID.ToString(),
                        proc.ProcID.ToString(),
                        SqlAccessValue(proc.ProcName),
                        proc.Duration), conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            return;
        }

        /// <summary>
        /// Speciality is always 'Ortho', and FirstName becomes a single space when empty. Any
        /// failure is logged and then rethrown with a bare throw, which keeps the original stack
        /// trace.
        /// </summary>
        internal void InsertStaff(StaffDTO staff)
        {
            try
            {
                using (OleDbConnection conn = GetConnection("Sesame"))
                {
                    string cmdString = string.Format(
                    "insert into Staff (id, firstname, lastname, speciality) values ('{0}',{1},{2},'{3}')",
                        staff.StaffID.ToString(),
                        SqlAccessRequiredValue(staff.FirstName), 
                        SqlAccessValue(staff.LastName), 
                        "Ortho");

                    using (OleDbCommand cmd = new OleDbCommand(cmdString, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(log, ex);
                throw;
            }
        }

        /// <summary>
        /// Wraps the whole list in one transaction that is committed once, after the loop. Each
        /// recall is written by InsertRecall through a separate connection.
        /// </summary>
        internal int InsertAllRecalls(List<RecallDTO> lstRecalls)
        {
            int iCount = 0;
            using (OleDbConnection conn = GetConnection("Sesame"))
            {
                using (OleDbTransaction trans = conn.BeginTransaction())
                {
                    foreach (RecallDTO recall in lstRecalls)
                    {
                        iCount++;

                        InsertRecall(recall);
                    }
                    trans.Commit();
                }
            }

            return iCount;
        }

        /// <summary>
        /// RecallDate is written as a date only, or as Null when it is DateTime.MinValue. IDs are
        /// quoted as text.
        /// </summary>
        internal void InsertRecall(RecallDTO recall)
        {
            try
            {
                using (OleDbConnection conn = GetConnection("Sesame"))
                {
                    string cmdString = string.Format(
                    "insert into Recalls (id, PatientID, OfficeID, RecallDate) values ('{0}','{1}','{2}',{3})",
                        recall.RecallID.ToString(),
                        recall.PatientID.ToString(),
                        recall.OfficeID.ToString(),
                        SqlAccessValue(recall.RecallDate));
                     
                    using (OleDbCommand cmd = new OleDbCommand(cmdString, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(log, ex);
                throw;
            }
        }

        /// <summary>
        /// Commits and restarts the transaction every 10000 records and logs progress on every
        /// commit.
        /// </summary>
        internal int InsertAllAppointment(List<AppointmentDTO> lstAppts)
        {
            int iCount = 0;
            using (OleDbConnection conn = GetConnection("Sesame"))
            {
                OleDbTransaction trans = conn.BeginTransaction();

                foreach (AppointmentDTO appt in lstAppts)
                {

                    iCount++;

                    InsertAppointment(appt);

                    if (iCount % 10000 == 0)
                    {
                        trans.Commit();
                        trans = conn.BeginTransaction();
                        AppLogger.Debug(log, "Appts in progress: " + iCount.ToString() + " inserts");
                    }
                }

                trans.Commit();
            }

            return iCount;
        }

        /// <summary>
        /// cmd is declared outside the try so the catch can log the query that failed. It is still
        /// null if the failure happens before the first command is built, for example in
        /// GetConnection or string.Format.
        /// </summary>
        private void InsertAppointment(AppointmentDTO appt)
        {
            OleDbCommand cmd = null;
            try
            {
                using (OleDbConnection conn = GetConnection("Sesame"))
                {
                    // The appointment time adds StartTime's time of day to ApptDate. If ApptDate
                    // is a day at midnight and StartTime's time is 09:30, the stored value is that
                    // day at 09:30; StartTime's own date is ignored.
                    string cmdString = string.Format(
                        "insert into Appointments (id, patientID, staffID, OfficeID, AppointmentDateTime , Duration, Amount, Status, Noshow) values ('{0}','{1}', '{2}', '{3}', {4} , {5}, 0, '{6}', {7})",
                        appt.ApptID.ToString(),
                        appt.PatientID.ToString(),
                        appt.DoctorID.ToString(),
                        appt.OfficeID.ToString(),
                        SqlAccessValue(appt.ApptDate.Add(appt.StartTime.TimeOfDay), true),
                        appt.Duration,
                        ConvertApptStatus(appt.Status, appt.ApptDate),
                        ConvertNoShow(appt.Status));

                    cmd = new OleDbCommand(cmdString, conn);
                    cmd.ExecuteNonQuery();
                    // Disposed explicitly rather than with using, because the same variable is
                    // reused for the link command and must stay visible to the catch block.
                    cmd.Dispose();

                    // add appointment-procedure link
                    cmd = new OleDbCommand(string.Format(
                         "insert into AppointmentProcedureLinks (ID, AppointmentID, ProcedureID) values ('{0}','{1}','{2}')",
                         appt.ApptID.ToString() + appt.Proc.ProcID.ToString(),
                         appt.ApptID.ToString(),
                         appt.Proc.ProcID.ToString()), conn);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // ParseQuery receives whichever command was built last, so a failure in the link
                // insert logs the link query.
                AppLogger.Error(log, ParseQuery(cmd), ex);
                throw;
            }
        }

        /// <summary>
        /// Matches without regard to case: "m" gives "Made" and "b" gives "Broken". Any other
        /// status is decided by date. A date before today gives an empty string, which is inserted
        /// quoted as '' rather than Null. Today or later gives "Future".
        /// </summary>
        private string ConvertApptStatus(string apptStatus, DateTime apptDate)
        {
            switch (apptStatus.ToLower())
            {
                case "m":
                    return "Made";
                case "b":
                    return "Broken";
                default:
                    if (apptDate < DateTime.Today)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return "Future";
                    }
            }
        }

        /// <summary>
        /// Only "b", in any case, marks a no-show as 1. This is the same code ConvertApptStatus
        /// maps to "Broken".
        /// </summary>
        private int ConvertNoShow(string apptStatus)
        {
            if (apptStatus.ToLower() == "b")
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Commits and restarts the transaction every 5000 contracts and logs on each commit.
        /// </summary>
        internal int InsertAllAccounts(List<ContractRespPartyDTO> lstContracts)
        {
            int iCount = 0;
            using (OleDbConnection conn = GetConnection("Sesame"))
            {
                OleDbTransaction trans = conn.BeginTransaction();

                foreach (ContractRespPartyDTO a in lstContracts)
                {
                    iCount++;
                    InsertAccount(a);
                    if (iCount % 5000 == 0)
                    {
                        trans.Commit();
                        trans = conn.BeginTransaction();
                        AppLogger.Debug(log, "Accounts in progress: " + iCount.ToString() + " inserts");
                    }
                }

                trans.Commit();
            }

            return iCount;
        }

        private void InsertAccount(ContractRespPartyDTO contract)
        {
            OleDbCommand cmd = null;
            try
            {
                using (OleDbConnection conn = GetConnection("Sesame"))
                {
                    // An InsuranceContracts row is written only when RsiId is set, and its id is
                    // the RsiId text. The Accounts insert below passes the same RsiId through
                    // SqlAccessValue(Guid), so an account without insurance gets a Null
                    // InsuranceContractID.
                    if (contract.RsiId != Guid.Empty)
                    {
                        cmd = new OleDbCommand(string.Format(
                            "insert into InsuranceContracts (ID, IID, InsurancePlan, Carrier, InsurancePlanType, Rank, " +
                                "DentalBenefit, DentalUsed, OrthoBenefit, OrthoUsed, BenefitMonth, EmployerID) " +
                                "values  ('{0}', '{1}', {2}, '{3}', {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11})",
                            contract.RsiId.ToString(),
                            embeddedQuotes(Convert.ToString(contract.PatientID)),
                            "Null",
                            embeddedQuotes(contract.InsName),
                            ConvertInsurancePlanType(contract.Coverage),
                            1,
                            "Null",
                            "Null",
                            "Null",
                            "Null",
                            "Null",
                            "Null"), conn);
                        cmd.ExecuteNonQuery();
                    }
                    // The invariant culture makes decimal amounts use a period in the SQL on any
                    // machine. currentDue is PastDue[1] plus PastDue[2], so 10 and 5 give 15.
                    // Over30, Over60 and Over90 take indices 3, 4 and 5. Index 0 is never read,
                    // and the array needs at least six elements.
                    cmd = new OleDbCommand(string.Format(CultureInfo.InvariantCulture,
                        "insert into Accounts (id, patientResponsibleLinkID, InsuranceContractID, currentDue, Over30, Over60, Over90, Balance, Total, NextPaymentDate, NextPaymentAmount) " +
                            "values  ('{0}', '{1}', {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10})",
                        embeddedQuotes(Convert.ToString(contract.CrpID)),
                        embeddedQuotes(contract.PatientID.ToString() + contract.RespPartyID.ToString()),
                        SqlAccessValue(contract.RsiId),
                        contract.PastDue[1] + contract.PastDue[2],
                        contract.PastDue[3],
                        contract.PastDue[4],
                        contract.PastDue[5],
                        contract.Balance,
                        contract.AmtDue,
                        SqlAccessValue(contract.NextMonthlyDate),
                        SqlAccessValue(contract.NextMonthlyAmt)), conn);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(log, ParseQuery(cmd), ex);
                throw;
            }
        }

        /// <summary>
        /// "medical", in any case, gives plan type 0. Every other value, including an empty one,
        /// gives 1.
        /// </summary>
        private int ConvertInsurancePlanType(string coverage)
        {
            if (coverage.ToLower() == "medical")
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Counts ledger rows, not contracts. Two contracts with 3 and 4 bills return 7. Batches of
        /// 5000 are counted across contract boundaries.
        /// </summary>
        internal int InsertAllLedgers(List<ContractRespPartyDTO> lstContracts)
        {
            int iCount = 0;
            using (OleDbConnection conn = GetConnection("Sesame"))
            {
                OleDbTransaction trans = conn.BeginTransaction();

                foreach (ContractRespPartyDTO contract in lstContracts)
                {
                    foreach (BillingDTO bill in contract.LstBilling)
                    {
                        iCount++;
                        InsertBilling(contract, bill);

                        if (iCount % 5000 == 0)
                        {
                            trans.Commit();
                            trans = conn.BeginTransaction();
                            AppLogger.Debug(log, "Billing in progress: " + iCount.ToString() + " inserts");
                        }
                    }
                }
                trans.Commit();
            }

            return iCount;
        }

        /// <summary>
        /// accountID is the CrpID text, the same value InsertAccount stores as Accounts.id, which
        /// ties each ledger row to its account.
        /// </summary>
        private void InsertBilling(ContractRespPartyDTO contract, BillingDTO bill)
        {
            OleDbCommand cmd = null;
            try
            {
                using (OleDbConnection conn = GetConnection("Sesame"))
                {
                    // TransDate keeps its time of day, or becomes Null when it is MinValue.
                    // Description becomes a single space when empty. LedgerType goes in quoted
                    // with only quote doubling. Amounts are formatted in the invariant culture.
                    cmd = new OleDbCommand(string.Format(CultureInfo.InvariantCulture,
                        "insert into Ledgers (id, accountID, LedgerDateTime, Amount, Description, LedgerType, Due, Balance) " +
                            "values ('{0}','{1}',{2},{3},{4},'{5}',{6},{7})",
                        embeddedQuotes(bill.BillingID.ToString()),
                        embeddedQuotes(Convert.ToString(contract.CrpID)),
                        SqlAccessValue(bill.TransDate, true),
                        bill.Amt,
                        SqlAccessRequiredValue(bill.Description),
                        embeddedQuotes(bill.LedgerType),
                        bill.AmtDue,
                        bill.Balance), conn);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(log, ParseQuery(cmd), ex);
                throw;
            }
        }

        // this function creates a value guaranteed not to be an empty string.
        private string SqlAccessRequiredValue(string s)
        {
            // An empty input gives a quoted single space. Any other input is quoted with inner
            // quotes doubled, so it's becomes 'it''s'. A null input throws when Length is read.
            if(s.Length == 0)
            {
                return "' '";
            }
            else
            {
                return "'" + embeddedQuotes(s) + "'";
            }
        }

        /// <summary>
        /// An empty input gives the bare keyword Null, so callers place the result in the SQL
        /// without quotes of their own. Otherwise the value is quoted with inner quotes doubled.
        /// </summary>
        private string SqlAccessValue(string s)
        {
            if(s.Length == 0)
            {
                return "Null";
            }
            else
            {
                return "'" + embeddedQuotes(s) + "'";
            }
        }

        /// <summary>
        /// Only doubles single quotes and adds no outer quotes; the caller supplies those. A null
        /// input is returned unchanged, and string.Format then renders it as empty text.
        /// </summary>
        private string embeddedQuotes(string s)
        {
            if(s != null && s.IndexOf('\'') >= 0)
            {
                s = s.Replace("'", "''");
            }

            return s;
        }

        /// <summary>
        /// Guid.Empty gives Null. Any other Guid gives its quoted text; that text never contains
        /// quotes, so embeddedQuotes leaves it unchanged.
        /// </summary>
        private string SqlAccessValue(Guid g)
        {
            if(g == Guid.Empty)
            {
                return "Null";
            }
            else
            {
                return "'" + embeddedQuotes(g.ToString()) + "'";
            }
        }

        /// <summary>
        /// Writes a date with no time of day.
        /// </summary>
        private string SqlAccessValue(DateTime d)
        {
            return SqlAccessValue(d, false);
        }

        /// <summary>
        /// DateTime.MinValue is treated as "no date" and gives Null. Other values are wrapped in #
        /// signs, which is how Access marks a date literal.
        /// </summary>
        private string SqlAccessValue(DateTime d, bool bTime)
        {
            if(d == DateTime.MinValue)
            {
                return "Null";
            }
            else
            {
                if(bTime)
                {
                    // "g" so it shows dates and times, in the month/day/year form Access reads
                    return "#" + d.ToString("g", CultureInfo.InvariantCulture) + "#";
                }
                else
                {
                    // The invariant "d" pattern gives MM/dd/yyyy with no time part.
                    return "#" + d.ToString("d", CultureInfo.InvariantCulture) + "#";
                }
            }
        }

        /// <summary>
        /// decimal.MinValue is treated as "no amount" and gives Null. Other values use the
        /// invariant culture, so the decimal separator is always a period.
        /// </summary>
        private string SqlAccessValue(decimal d)
        {
            if(d == decimal.MinValue)
            {
                return "Null";
            }
            else
            {
                return d.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns an already opened connection that the caller must dispose, which every caller
        /// does with using. A missing entry makes ConnectionStrings[connName] null, so this line
        /// throws NullReferenceException.
        /// </summary>
        private OleDbConnection GetConnection(string connName)
        {
            OleDbConnection conn = new OleDbConnection(ConfigurationManager.ConnectionStrings[connName].ConnectionString);
            conn.Open();
            return conn;
        }
    }
}
