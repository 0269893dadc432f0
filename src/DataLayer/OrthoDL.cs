/*
 * Reads practice data from the SQL Server database named by the OrthoMaster connection string and
 * maps it into the integrator's transfer objects: patients, responsible parties, the office,
 * procedures, staff, recalls, appointments, and contract accounts with their billing ledgers.
 * Every query runs on a connection that GetConnection opens and a using block disposes.
 * GetPatientsForDownload builds the set of patient ids with recent activity. Callers pass that set
 * to GetAppointments and GetAccounts, which load wider results and keep only rows for those
 * patients. GetAccounts also ages each account's ledger into six past-due slots, using day counts
 * from GetStatementDates and the running allocation in calcPastDue.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Linq;
using SesameIntegrator.DataTransferObjects;
using System.Data.Sql;

namespace SesameIntegrator.DataLayer
{
    /// <summary>
    /// The getValue helpers that read columns from a reader come from BaseDL. The test flag is read
    /// once at construction, so a changed setting takes effect only on a new instance.
    /// </summary>
    class OrthoDL : BaseDL
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(OrthoDL));

        /// <summary>
        /// True when the 'test' app setting parses as true. Each query that checks it appends a
        /// fixed date filter, which narrows the rows returned.
        /// </summary>
        bool _bTest = false;        

        internal OrthoDL()
        {
            // Boolean.TryParse accepts 'true' or 'false' in any letter case. It leaves the flag
            // false when the setting is missing or is some other text.
            if (!Boolean.TryParse(Common.GetAppKey("test"), out _bTest))
                _bTest = false;

            AppLogger.Debug(log, "Test mode: " + _bTest.ToString());
        }

        /// <summary>
        /// Returns the ids of non-deleted patients that have an appointment, a billing transaction
        /// or a needs_appt record dated strictly after lastestDate. UNION removes duplicate ids
        /// across the three selects, and the HashSet would keep each id once anyway.
        /// </summary>
        internal HashSet<int> GetPatientsForDownload(DateTime lastestDate)
        {
            HashSet<int> hsPatientsForDownload = new HashSet<int>();
            using (SqlConnection sqlConn = GetConnection("OrthoMaster"))
            {
                string sql = "select p.unid from patient p where delete_f = 0 and exists (select 1 from appt a where a.patient_id = p.Unid and a.office_date > @lastestDate)";

                // The test filter is appended after each EXISTS clause so that it limits the outer
                // patient rows of every one of the three selects. A single filter at the end would
                // bind only to the last select of the UNION.
                if (_bTest)
                    sql = sql + " and create_date > '2020-01-01'"; 

                sql = sql +
                    " union select p.unid from patient p where delete_f = 0 and exists (select 1 from billing b where b.patient_id = p.Unid and b.trans_date > @lastestDate)";

                if (_bTest)
                    sql = sql + " and create_date > '2020-01-01'";

                sql = sql +
                " union select p.unid from patient p where delete_f = 0 and exists (select 1 from needs_appt na where na.patient_id = p.Unid and na.needs_date > @lastestDate)";

                if (_bTest)
                    sql = sql + " and create_date > '2020-01-01'";

                using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                {
                    // The three selects all refer to this one @lastestDate parameter. Sending it
                    // typed as DateTime avoids converting a date string on the server.
                    SqlParameter p1 = new SqlParameter("@lastestDate", SqlDbType.DateTime);
                    p1.Value = lastestDate;
                    sqlCmd.Parameters.Add(p1);

                    // 300 seconds replaces the 30-second SqlCommand default for long scans.
                    sqlCmd.CommandTimeout = 300;
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        hsPatientsForDownload.Add(getValueInt(sqlReader, "unid"));
                    }
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
            }

            return hsPatientsForDownload;
        }

        /// <summary>
        /// Loads every non-deleted patient with address and up to four phone numbers. The phones
        /// are picked per patient by correlated subqueries on patient_phone. The mobile number is
        /// one of the Mobile, Mom Cell and Dad Cell types: the one whose phone_type has the lowest
        /// sort_order.
        /// </summary>
        internal List<PatientDTO> GetPatients()
        {
            List<PatientDTO> lstPatients = new List<PatientDTO>();
            using (SqlConnection sqlConn = GetConnection("OrthoMaster"))
            {
                string sql = "select pat.*" +
                    ", (select phone from patient_phone where patient_id = pat.unid and phone_type = 'Home') as [home_phone]" +
                    ", (select phone from patient_phone where patient_id = pat.unid and phone_type = 'Work') as [work_phone]" +
                    ", (select top 1 phone from patient_phone pp join phone_type pt on pt.phone_type = pp.phone_type where pp.patient_id = pat.unid and pp.phone_type in ('Mobile', 'Mom Cell', 'Dad Cell') order by pt.sort_order) as [mobile_phone]" +
                    ", (select phone from patient_phone where patient_id = pat.unid and phone_type = 'Other') as [other_phone]" +
                    " from patient pat where pat.delete_f = 0";
                
                if (_bTest)
                    sql = sql + " and create_date > '2020-01-01'";

                using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                {
                    sqlCmd.CommandTimeout = 300;
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        PatientDTO patient = new PatientDTO();
                        patient.PatientID = getValueInt(sqlReader, "unid");
                        patient.LastName = getValueString(sqlReader, "last_name");
                        patient.FirstName = getValueString(sqlReader, "first_name");
                        patient.FullName = getValueString(sqlReader, "full_name");
                        patient.Email = getValueString(sqlReader, "email");
                        patient.BirthDate = getValueDateTime(sqlReader, "birth_date");
                        patient.Sex = getValueString(sqlReader, "sex");
                        patient.Status = getValueString(sqlReader, "status");
                        // Country is not read from the row; every patient gets USA.
                        patient.Address.Country = "USA";
                        patient.Address.State = getValueString(sqlReader, "state");
                        patient.Address.City = getValueString(sqlReader, "city");
                        patient.Address.Street = getValueString(sqlReader, "address");
                        patient.Address.ZipCode = getValueString(sqlReader, "zip");
                        patient.Phone.Home = getValueString(sqlReader, "home_phone");
                        patient.Phone.Work = getValueString(sqlReader, "work_phone");
                        patient.Phone.Mobile = getValueString(sqlReader, "mobile_phone");
                        patient.Phone.Other = getValueString(sqlReader, "other_phone");
                        lstPatients.Add(patient);
                    }
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
            }

            return lstPatients;
        }

        /// <summary>
        /// Returns responsible parties, each with the list of its links (resp_party_xref rows) to
        /// non-deleted patients. The query yields one row per link. Each row is inner-joined to the
        /// party's spouse record with spouse_num 1, which supplies name and birth date. A link
        /// whose party has no such spouse row is dropped.
        /// </summary>
        internal List<RespPartyDTO> GetRespParty()
        {
            List<RespPartyDTO> lstResPartyDTO = new List<RespPartyDTO>();
            using (SqlConnection sqlConn = GetConnection("OrthoMaster"))
            {
                string sql = "select rp.*, rpx.rpx_id, rpx.patient_id, rpx.relation, rpx.rank, rpx.lives_with_patient_f, locked_f, rpx.spouse_relation_1, rpx.spouse_relation_2, s.first_name, s.last_name, s.birth" +
                    ", (select phone from patient_phone where patient_id = pat.unid and phone_type = 'Home') as [home_phone]" +
                    ", (select phone from patient_phone where patient_id = pat.unid and phone_type = 'Work') as [work_phone]" +
                    ", (select top 1 phone from patient_phone pp join phone_type pt on pt.phone_type = pp.phone_type where pp.patient_id = pat.unid and pp.phone_type in ('Mobile', 'Mom Cell', 'Dad Cell') order by pt.sort_order) as [mobile_phone]" +
                    ", (select phone from patient_phone where patient_id = pat.unid and phone_type = 'Other') as [other_phone]" +
                    " from resp_party rp join resp_party_xref rpx on rpx.resp_party_id = rp.resp_party_id" +
                    " join spouse s on s.resp_party_id = rpx.resp_party_id and s.spouse_num = 1" +
                    " join patient pat on pat.unid = rpx.patient_id" +
                    " where pat.delete_f = 0";

                if (_bTest)
                    sql = sql + " and rp.create_date > '2020-01-01'";

                // Ordering by resp_party_id keeps all rows of one party adjacent, and the grouping
                // loop below relies on that. Without the ordering, one party would be split into
                // several DTOs.
                sql = sql + " order by rp.resp_party_id";
                                
                using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                {
                    sqlCmd.CommandTimeout = 300;
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    // respId tracks the party being filled. The RespPartyDTO made here is a
                    // placeholder, replaced as soon as a row brings a new id.
                    Guid respId = Guid.Empty;
                    RespPartyDTO respParty = new RespPartyDTO();
                    while (sqlReader.Read())
                    {
                        // A new id starts a new DTO and adds it to the list at once. Its fields
                        // are filled from this first row of the group, and later rows of the same
                        // party only add links.
                        if (getValueGuid(sqlReader, "resp_party_id") != respId)
                        {
                            respId = getValueGuid(sqlReader, "resp_party_id");
                            respParty = new RespPartyDTO();
                            lstResPartyDTO.Add(respParty);
                            respParty.RespPartyID = getValueGuid(sqlReader, "resp_party_id");
                            respParty.LastName = getValueString(sqlReader, "last_name");
                            respParty.FirstName = getValueString(sqlReader, "first_name");
                            respParty.Email = getValueString(sqlReader, "email");
                            respParty.BirthDate = getValueDateTime(sqlReader, "birth");
                            respParty.Address.Country = "USA";
                            respParty.Address.State = getValueString(sqlReader, "state");
                            respParty.Address.City = getValueString(sqlReader, "city");
                            respParty.Address.Street = getValueString(sqlReader, "addr1");
                            respParty.Address.ZipCode = getValueString(sqlReader, "zip");
                            respParty.Phone.Home = getValueString(sqlReader, "home_phone");
                            respParty.Phone.Work = getValueString(sqlReader, "work_phone");
                            respParty.Phone.Mobile = getValueString(sqlReader, "mobile_phone");
                            respParty.Phone.Other = getValueString(sqlReader, "other_phone");
                        }

                        // Runs for every row, including the first of a group, so each party gets
                        // one RespPartyXrefDTO per patient it is linked to.
                        RespPartyXrefDTO rpx = new RespPartyXrefDTO();
                        respParty.Rpx.Add(rpx);
                        rpx.RpxID = getValueGuid(sqlReader, "rpx_id");
                        rpx.PatientID = getValueInt(sqlReader, "patient_id");
                        rpx.Relation = getValueString(sqlReader, "relation");
                        rpx.Rank = getValueSmallInt(sqlReader, "rank");
                        rpx.SpouseRelation1 = getValueString(sqlReader, "spouse_relation_1");
                        rpx.SpouseRelation2 = getValueString(sqlReader, "spouse_relation_2");
                        rpx.LivesWithPatient = getValueBool(sqlReader, "lives_with_patient_f");
                    }
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
            }            

            return lstResPartyDTO;
        }

        /// <summary>
        /// Builds the single office record from key/value rows in config with category 'Company'.
        /// OfficeID is fixed at 1 and Country at USA. Config names are matched case-insensitively
        /// through ToLower, and names not listed are ignored. A field with no matching row keeps
        /// its default. If a name appears twice, the later row read wins.
        /// </summary>
        internal OfficeDTO GetCompany()
        {
            OfficeDTO office = new OfficeDTO();
            office.OfficeID = 1;
            office.Address.Country = "USA";
            using (SqlConnection sqlConn = GetConnection("OrthoMaster"))
            {
                string sql = "select * from config where category = 'Company'";
                using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                {
                    sqlCmd.CommandTimeout = 300;
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        switch (getValueString(sqlReader, "config_name").ToLower())
                        {
                            case "addr1":
                                office.Address.Street = getValueString(sqlReader, "config_value");
                                break;
                            case "city":
                                office.Address.City = getValueString(sqlReader, "config_value");
                                break;
                            case "name":
                                office.Name = getValueString(sqlReader, "config_value");
                                break;
                            case "phone":
                                office.Phone = getValueString(sqlReader, "config_value");
                                break;
                            case "state":
                                office.Address.State = getValueString(sqlReader, "config_value");
                                break;
                            case "website":
                                office.Website = getValueString(sqlReader, "config_value");
                                break;
                            case "zip":
                                office.Address.ZipCode = getValueString(sqlReader, "config_value");
                                break;
                        }
                    }
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
            }

            return office;
        }

        /// <summary>
        /// Maps every procs row, with no reserved or other filter, to id, name and primary duration
        /// in minutes.
        /// </summary>
        internal List<ProcDTO> GetProcedures()
        {
            List<ProcDTO> lstProcs = new List<ProcDTO>();
            using (SqlConnection sqlConn = GetConnection("OrthoMaster"))
            {
                string sql = "select * from procs";
                using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                {
                    sqlCmd.CommandTimeout = 300;
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        ProcDTO proc = new ProcDTO();
                        lstProcs.Add(proc);
                        proc.ProcID = getValueInt(sqlReader, "unid");
                        proc.ProcName = getValueString(sqlReader, "proc_name");
                        proc.Duration = getValueSmallInt(sqlReader, "prim_minutes");
                    }
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
            }

            return lstProcs;
        }

        /// <summary>
        /// Returns users of the given user_type, reading only id and display_name. The display name
        /// is stored in LastName. A null type is sent as DBNull, and the equality test then matches
        /// no rows under SQL null comparison.
        /// </summary>
        internal List<StaffDTO> GetStaff(string type)
        {
            List<StaffDTO> lstStaff = new List<StaffDTO>();
            using (SqlConnection sqlConn = GetConnection("OrthoMaster"))
            {
                string sql = "select * from users where user_type = @type";
                using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                {
                    sqlCmd.Parameters.AddWithValue("@type", (object)type ?? DBNull.Value);
                    sqlCmd.CommandTimeout = 300;
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        StaffDTO staff = new StaffDTO();
                        lstStaff.Add(staff);
                        staff.StaffID = getValueInt(sqlReader, "unid");
                        staff.LastName = getValueString(sqlReader, "display_name");
                    }
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
            }
            return lstStaff;
        }

        /// <summary>
        /// Loads needs_appt rows filtered by the NeedsRecall app setting. 'recall' keeps recall_f =
        /// 1 and 'needs' keeps recall_f = 0, both compared ignoring case. Other settings load all
        /// rows. There is no patient delete check and no test-mode filter here.
        /// </summary>
        internal List<RecallDTO> GetRecalls()
        {
            List<RecallDTO> lstRecalls = new List<RecallDTO>();
            using (SqlConnection sqlConn = GetConnection("OrthoMaster"))
            {
                // The setting is read on every call, so a change applies to the next call without
                // recreating the object.
                string recallOrNeeds = Common.GetAppKey("NeedsRecall");
                string filter = string.Empty;
                if (recallOrNeeds.Equals("recall", StringComparison.CurrentCultureIgnoreCase))
                    filter = " where recall_f = 1";
                else if (recallOrNeeds.Equals("needs", StringComparison.CurrentCultureIgnoreCase))
                    filter = " where recall_f = 0";

                if (filter.Length > 0)
                    AppLogger.Debug(log, "Retrieve recall " + filter);

                string sql = "select * from needs_appt" + filter;
                using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                {
                    sqlCmd.CommandTimeout = 300;
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        RecallDTO recall = new RecallDTO();
                        lstRecalls.Add(recall);
                        recall.RecallID = getValueGuid(sqlReader, "unid");
                        recall.PatientID = getValueInt(sqlReader, "patient_id");
                        recall.OfficeID = getValueSmallInt(sqlReader, "office");
                        recall.RecallDate = getValueDateTime(sqlReader, "needs_date");
                    }
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
            }
            return lstRecalls;
        }

        /// <summary>
        /// Returns appointments of the patients in hsPatientsForDownload. The query loads every
        /// appointment of a non-deleted patient whose procedure is not reserved. The patient set is
        /// then applied row by row in memory, so the SQL text does not depend on the set's size.
        /// </summary>
        internal List<AppointmentDTO> GetAppointments(HashSet<int> hsPatientsForDownload)
        {
            List<AppointmentDTO> lstAppointments = new List<AppointmentDTO>();
            using (SqlConnection sqlConn = GetConnection("OrthoMaster"))
            {
                // The procedure's unid and prim_minutes are aliased (proc_unid, proc_prim_minutes)
                // because a.* already brings the appointment's own unid.
                string sql = "select a.*, p.unid proc_unid, p.proc_name, p.prim_minutes proc_prim_minutes" +
                    " from appt a join procs p on p.unid = a.proc_id" +
                    " join patient pat on pat.unid = a.patient_id" +
                    " where p.reserved_f = 0 and pat.delete_f = 0";

                // In test mode the cutoff is on office_date, not on the patient create_date used
                // by the other queries.
                if (_bTest)
                    sql = sql + " and office_date > '2025-04-01'";

                using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                {
                    sqlCmd.CommandTimeout = 300;
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        if (hsPatientsForDownload.Contains(getValueInt(sqlReader, "patient_id")))
                        {
                            AppointmentDTO appt = new AppointmentDTO();
                            lstAppointments.Add(appt);
                            appt.ApptID = getValueGuid(sqlReader, "unid");
                            appt.PatientID = getValueInt(sqlReader, "patient_id");
                            appt.OfficeID = getValueSmallInt(sqlReader, "office");
                            appt.ApptDate = getValueDateTime(sqlReader, "office_date");
                            appt.StartTime = getValueDateTime(sqlReader, "prim_start_time");
                            // Counts minutes inclusively: a start of 9:00 and an end of 9:29 give
                            // 29 + 1 = 30. Any fractional minute is dropped by the cast to short.
                            appt.Duration = (short)(getValueDateTime(sqlReader, "prim_end_time").Subtract(getValueDateTime(sqlReader, "prim_start_time")).TotalMinutes + 1);
                            appt.Status = getValueString(sqlReader, "status");
                            appt.DoctorID = getValueInt(sqlReader, "doctor_id");
                            appt.Proc.ProcID = getValueInt(sqlReader, "proc_unid");
                            appt.Proc.ProcName = getValueString(sqlReader, "proc_name");
                            appt.Proc.Duration = getValueSmallInt(sqlReader, "proc_prim_minutes");
                        }
                    }
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
            }

            return lstAppointments;
        }

        /// <summary>
        /// Returns contract responsible-party accounts for the patients in the set, each with its
        /// full billing ledger, running totals and six aged past-due amounts. An outer query lists
        /// accounts on contracts with status 0 or 1. For each account kept, a second query loads
        /// its billing rows in trans_date order. Any exception, including an unknown debit/credit
        /// code, is logged and rethrown.
        /// </summary>
        internal List<ContractRespPartyDTO> GetAccounts(HashSet<int> hsPatientsForDownload)
        {
            try
            {
                // Statement ages are computed once, before any account is read, and every
                // account's aging shares them.
                int[] iStmtDays = GetStatementDates();
                List<ContractRespPartyDTO> lstContractRespParty = new List<ContractRespPartyDTO>();

                // ins_ledger_f is 1 for an Insurance relation with no rpx_spouse_ins link, and the
                // loop skips those rows. next_monthly_date is one month after the newest statement
                // date, and is set only while unbilled is positive. prev_monthly_* come from the
                // newest MonthlyFee billing row. last_payment_* come from the newest
                // non-adjustment credit, negated so a payment reads as positive. A first_date of
                // 1900-01-01 is returned as null.
                string sql = "select crp.crp_id, crp.contract_id, rp.resp_party_id, c.patient_id, crp.total_fee, crp.balance, crp.monthly_amt, crp.months, crp.initial_amt, crp.unbilled, crp.amt_due, rsi.rsi_id, rsi.coverage, i.ins_name" +
                    ", case when c.first_date is null or c.first_date = '1900-01-01' then null else c.first_date end first_date" +
                    ", (select top 1 contract_monthly_id from contract_monthlies where(crp_id = crp.crp_id And billing_id Is null And bill_f = 0) order by month_number) cm_unid" +
                    ", (select top 1 amt from contract_monthlies where(crp_id = crp.crp_id And billing_id Is null And bill_f = 0) order by month_number) next_monthly_amt" +
                    ", case when crp.unbilled > 0 then crp.monthly_amt else 0 end next_monthly_amt" +
                    ", case when crp.unbilled > 0 then (select dateadd(m,1,max(stmt_date)) from statement_control) else Null end next_monthly_date" +
                    ", (select top 1 amt from billing b join transaction_type tt on tt.transaction_type_id = b.transaction_type_id where b.crp_id = crp.crp_id and tt.internal_use_cd = 'MonthlyFee' order by trans_date desc) prev_monthly_amt" +
                    ", (select top 1 trans_date from billing b join transaction_type tt on tt.transaction_type_id = b.transaction_type_id where crp_id = crp.crp_id and tt.internal_use_cd = 'MonthlyFee' order by trans_date desc) prev_monthly_date" +
                    ", (select top 1 amt * -1 from billing b join transaction_type tt on tt.transaction_type_id = b.transaction_type_id where b.crp_id = crp.crp_id and tt.default_debit_credit = 'C' and tt.adjustment_f = 0 order by trans_date desc) last_payment_amt" +
                    ", (select top 1 trans_date from billing b join transaction_type tt on tt.transaction_type_id = b.transaction_type_id where b.crp_id = crp.crp_id and tt.default_debit_credit = 'C' and tt.adjustment_f = 0 order by trans_date desc) last_payment_date" +
                    ", case when rpx.relation = 'Insurance' and crp.rsi_id is null then 1 else 0 end ins_ledger_f" +
                    " from contract c join contract_resp_party crp on crp.contract_id = c.contract_id" +
                    " join resp_party_xref rpx on rpx.rpx_id = crp.rpx_id" +
                    " join resp_party rp on rp.resp_party_id = rpx.resp_party_id" +
                    " left join rpx_spouse_ins rsi on rsi.rsi_id = crp.rsi_id" +
                    " left join ins_name i on i.ins_name_id = rsi.ins_name_id" +
                    " where c.status in (0,1)";

                // patient is not joined in this query, so test mode filters contracts by patient
                // create_date through a subquery.
                if (_bTest)
                    sql = sql + " and c.patient_id in (select unid from patient where create_date > '01/01/2020')";

                using (SqlConnection sqlConn = GetConnection("OrthoMaster"))
                {
                    using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                    {
                        sqlCmd.CommandTimeout = 300;
                        SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                        while (sqlReader.Read())
                        {
                            // The patient set and the insurance ledger flag are checked in memory,
                            // after the rows are read.
                            if (hsPatientsForDownload.Contains(getValueInt(sqlReader, "patient_id")) && getValueInt(sqlReader, "ins_ledger_f") == 0) {
                                ContractRespPartyDTO crp = new ContractRespPartyDTO();
                                crp.CrpID = getValueGuid(sqlReader, "crp_id");
                                crp.ContractID = getValueGuid(sqlReader, "contract_id");
                                crp.RespPartyID = getValueGuid(sqlReader, "resp_party_id");
                                crp.PatientID = getValueInt(sqlReader, "patient_id");
                                crp.NextMonthlyAmt = getValueMoney(sqlReader, "next_monthly_amt");
                                crp.NextMonthlyDate = getValueDateTime(sqlReader, "next_monthly_date");
                                // The previous monthly amount and date are kept only while part of
                                // the contract is still unbilled. Otherwise they stay at their
                                // defaults.
                                if (getValueMoney(sqlReader, "unbilled") != 0)
                                {
                                    crp.PreviousMonthlyAmt = getValueMoney(sqlReader, "prev_monthly_amt");
                                    crp.PreviousMonthlyDate = getValueDateTime(sqlReader, "prev_monthly_date");
                                }
                                crp.LastPaymentAmt = getValueMoney(sqlReader, "last_payment_amt");
                                crp.LastPaymentDate = getValueDateTime(sqlReader, "last_payment_date");
                                crp.TotalFee = getValueMoney(sqlReader, "total_fee");
                                crp.Unbilled = getValueMoney(sqlReader, "unbilled");
                                crp.AmtDue = getValueMoney(sqlReader, "amt_due");
                                crp.Balance = getValueMoney(sqlReader, "balance");
                                crp.MonthlyAmt = getValueMoney(sqlReader, "monthly_amt");
                                crp.Months = getValueSmallInt(sqlReader, "months");
                                crp.AdjInitialAmt = getValueMoney(sqlReader, "initial_amt");
                                crp.AdjInitialDate = getValueDateTime(sqlReader, "first_date");
                                crp.RsiId = getValueGuid(sqlReader, "rsi_id");
                                crp.InsName = getValueString(sqlReader, "ins_name");
                                crp.Coverage = getValueString(sqlReader, "coverage");

                                // Slots 1 to 6 hold aged amounts from the newest age bracket to
                                // the oldest. Slot 0 is never written.
                                decimal[] nPastDue = new decimal[7];
                                sql = "select b.*, tt.default_debit_credit, tt.adjustment_f, tt.behavior_cd from billing b join transaction_type tt on tt.transaction_type_id = b.transaction_type_id join contract_resp_party crp on crp.crp_id = b.crp_id where b.crp_id = @crpID order by trans_date";
                                // A new parameter is made for each account because a SqlParameter
                                // can belong to only one command's parameter collection at a time.
                                SqlParameter p = new SqlParameter("@crpID", SqlDbType.UniqueIdentifier);
                                p.Value = crp.CrpID;              

                                // The outer reader still holds sqlConn, and a connection without
                                // multiple active result sets allows one open reader at a time,
                                // hence a second connection.
                                using (SqlConnection sqlConn2 = GetConnection("OrthoMaster"))
                                {
                                    SqlCommand sqlCmd2 = new SqlCommand(sql, sqlConn2);
                                    sqlCmd2.Parameters.Add(p);
                                    using (IDataReader dr = sqlCmd2.ExecuteReader())
                                    {
                                        // nPastDueTotal is the running sum of all amounts and
                                        // becomes each row's AmtDue. OBTotal starts at the
                                        // contract fee and drops by each behavior_cd 3 amount, and
                                        // Balance adds the two. Example: with TotalFee 1000, a
                                        // behavior 3 row of 200 gives AmtDue 200, OBTotal 800 and
                                        // Balance 1000. A later -50 payment then gives AmtDue 150
                                        // and Balance 950.
                                        Decimal nPastDueTotal = 0;
                                        decimal OBTotal = crp.TotalFee;
                                        while (dr.Read())
                                        {
                                            BillingDTO billing = new BillingDTO();
                                            crp.LstBilling.Add(billing);
                                            billing.BillingID = getValueGuid(dr, "billing_id");
                                            billing.Amt = getValueMoney(dr, "amt");
                                            nPastDueTotal = nPastDueTotal + billing.Amt;
                                            billing.AmtDue = nPastDueTotal;
                                            if (getValueSmallInt(dr, "behavior_cd") == 3)
                                                OBTotal = OBTotal - billing.Amt;

                                            billing.Balance = OBTotal + billing.AmtDue;
                                            billing.Description = getValueString(dr, "bill_desc");
                                            // Adjustments get ledger type 'A'. Otherwise a debit
                                            // 'D' maps to 'C' and a credit 'C' maps to 'P'. Any
                                            // other code throws, which ends the whole call through
                                            // the outer catch.
                                            if (getValueBool(dr, "adjustment_f"))
                                                billing.LedgerType = "A";
                                            else
                                            {
                                                switch (getValueString(dr, "default_debit_credit").ToLower())
                                                {
                                                    case "d":
                                                        billing.LedgerType = "C";
                                                        break;
                                                    case "c":
                                                        billing.LedgerType = "P";
                                                        break;
                                                    default:
                                                        throw new Exception("Invalid debit/credit: " + getValueString(dr, "default_debit_credit").ToLower());
                                                }                                                
                                            }

                                            billing.PatientID = getValueInt(dr, "patient_id");
                                            billing.TransDate = getValueDateTime(dr, "trans_date");
                                            // Rows are aged in trans_date order, so earlier
                                            // charges sit in their slots before later credits
                                            // offset them.
                                            calcPastDue(iStmtDays, nPastDue, getValueDecimal(dr, "amt"), getValueDateTime(dr, "trans_date"));
                                        }
                                    }
                                }
                                crp.PastDue[1] = nPastDue[1];
                                crp.PastDue[2] = nPastDue[2];
                                crp.PastDue[3] = nPastDue[3];
                                crp.PastDue[4] = nPastDue[4];
                                crp.PastDue[5] = nPastDue[5];
                                crp.PastDue[6] = nPastDue[6];
                                lstContractRespParty.Add(crp);
                            }
                        }
                    }
                }

                return lstContractRespParty;
            }
            catch (Exception ex)
            {
                AppLogger.Error(log, ex);
                throw;
            }            
        }

        /// <summary>
        /// Returns, in slots 1 to 6, the days from today back to each of the six newest statement
        /// dates, newest first, so the values grow with the slot number. Slot 0 stays 0. When fewer
        /// than six statements exist, the rest use 1/1/1990, which gives very large day counts.
        /// Example: statements 10, 40 and 70 days ago give [0, 10, 40, 70, d, d, d], with d the
        /// days since 1990.
        /// </summary>
        private int[] GetStatementDates()
        {
            DateTime[] iStmtDate = new DateTime[7];
            DateTime[] iStmtMonth = new DateTime[7];
            int[] iStmtDays = new int[7];

            string sql = "select top 6 stmt_date, stmt_month from statement_control order by stmt_date desc";

            int i = 0;
            using (SqlConnection sqlConn = GetConnection("OrthoMaster"))
            {
                using (SqlCommand sqlCmd = new SqlCommand(sql, sqlConn))
                {
                    sqlCmd.CommandTimeout = 300;
                    SqlDataReader sqlReader = sqlCmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        // Incrementing before storing fills slots 1 to 6 and leaves slot 0 unused.
                        i++;
                        iStmtDate[i] = getValueDateTime(sqlReader, "stmt_date");
                        iStmtMonth[i] = getValueDateTime(sqlReader, "stmt_month");
                    }
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
            }

            // Padding starts at the first slot not filled by a row. After six rows the loop does
            // not run.
            i = i + 1;
            for (; i <= 6; i++)
            {
                iStmtDate[i] = Convert.ToDateTime("1/1/1990");
                iStmtMonth[i] = Convert.ToDateTime("1/1/1990");
            }

            i = 1;
            while (i <= 6)
            {
                iStmtDays[i] =  (int) System.DateTime.Today.Subtract(iStmtDate[i]).TotalDays;
                i++;
            }

            return iStmtDays;
        }

        /// <summary>
        /// Ages one ledger amount into nPastDue slots 1 to 6, changing the array in place. A credit
        /// (negative nAmt) is first applied to positive slots, from the oldest (6) toward the
        /// newest (1). A charge first cancels negative slots, from the newest to the oldest.
        /// Whatever remains is added to the slot that matches the transaction's age.
        /// </summary>
        private void calcPastDue(int[] iStmtDays, decimal[] nPastDue, decimal nAmt, DateTime dTransDate)
        {
            try
            {
                int i = 0;
                int x = 0;
                if (nAmt < 0)
                {
                    // Example: with slots 1 to 6 at [100, 0, 50, 0, 0, 0] and nAmt -120, slot 3
                    // becomes -70, so it is zeroed and -70 carries on. Slot 1 then becomes 30,
                    // nAmt becomes 0 and the loop stops.
                    x = 6;
                    while (x >= 1)
                    {
                        if (nPastDue[x] > 0)
                        {
                            nPastDue[x] = nPastDue[x] + nAmt;
                            if (nPastDue[x] < 0)
                            {
                                nAmt = nPastDue[x];
                                nPastDue[x] = 0;
                            }
                            else
                            {
                                nAmt = 0;
                                break;
                            }
                        }
                        x = x - 1;
                    }
                }
                else
                {
                    // Unlike the credit branch there is no break. Once nAmt is 0, adding it to
                    // later negative slots leaves them unchanged.
                    x = 1;
                    while (x <= 6)
                    {
                        if (nPastDue[x] < 0)
                        {
                            nPastDue[x] = nPastDue[x] + nAmt;
                            if (nPastDue[x] > 0)
                            {
                                nAmt = nPastDue[x];
                                nPastDue[x] = 0;
                            }
                            else
                            {
                                nAmt = 0;
                            }
                        }
                        x = x + 1;
                    }
                }

                // i is the transaction's age in days. The loop looks for the highest x, from 5
                // down to 0, with age at least iStmtDays[x], and adds the remainder to slot x + 1.
                // With iStmtDays [0, 10, 40, 70, 100, 130, 160], an item 45 days old fails at 130,
                // 100 and 70 and lands in slot 3. iStmtDays[6] is never consulted, so slot 6 takes
                // everything at least iStmtDays[5] days old.
                i = (int) DateTime.Today.Subtract(dTransDate).TotalDays;
                x = 5;
                while (x >= 0)
                {
                    if (i >= iStmtDays[x])
                    {
                        nPastDue[x + 1] = nPastDue[x + 1] + nAmt;
                        break;
                    }
                    x = x - 1;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Opens and returns a connection for the named connection string in the application
        /// configuration. The caller owns it and disposes it with a using block. An unknown name
        /// makes the ConnectionStrings lookup return null, so reading ConnectionString throws.
        /// </summary>
        private SqlConnection GetConnection(string connName)
        {
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings[connName].ConnectionString);
            conn.Open();
            return conn;
        }
    }
}
