/*
 * Links a contract ID, a responsible-party ID and a patient ID, and carries the amounts, dates,
 * insurance fields and billing entries for that link. Program gets a list of these from
 * OrthoDL.GetAccounts and passes that same list to both InsertAllAccounts and InsertAllLedgers, so
 * LstBilling travels with each contract. Unlike the other DTOs, the amounts and PatientID have no
 * initializer and start at zero. Dates still start at DateTime.MinValue and IDs at Guid.Empty.
 */
using System;
using System.Collections.Generic;

namespace SesameIntegrator.DataTransferObjects
{
    internal class ContractRespPartyDTO
    {
        private Guid _crpID = Guid.Empty;
        private Guid _contractID = Guid.Empty;
        private Guid _respPartyID = Guid.Empty;
        /// <summary>
        /// With no initializer, PatientID defaults to 0 rather than int.MinValue as in the other
        /// DTOs, so a 0 here can mean it was never assigned.
        /// </summary>
        private int _patientID;
        private decimal _nextMonthlyAmt;
        /// <summary>
        /// Dates keep DateTime.MinValue as the unset marker while the amounts next to them default
        /// to 0, so a zero amount paired with a MinValue date can mean that neither was assigned.
        /// </summary>
        private DateTime _nextMonthlyDate = DateTime.MinValue;
        private decimal _previousMonthlyAmt;
        private DateTime _previousMonthlyDate = DateTime.MinValue;
        private decimal _lastPaymentAmt;
        private DateTime _lastPaymentDate = DateTime.MinValue;
        private decimal _totalFee;
        private decimal _insAmt;
        private decimal _expectedInsAmt;
        private decimal _unbilled;
        private decimal _balance;
        private decimal _amtDue;
        /// <summary>
        /// Each instance gets its own array of seven zeroed entries. The getter returns the array
        /// itself, so writing PastDue[i] changes this object. The setter accepts an array of any
        /// length, or null.
        /// </summary>
        private decimal[] _pastDue = new decimal[7];
        private decimal _monthlyAmt;
        /// <summary>
        /// Months is a short, so it cannot hold values above 32767.
        /// </summary>
        private short _months;
        private decimal _adjInitialAmt;
        private DateTime _adjInitialDate = DateTime.MinValue;
        private Guid _rsiId = Guid.Empty;
        private string _insName = string.Empty;
        private string _coverage = string.Empty;
        /// <summary>
        /// Starts as an empty list so entries can be added without a null check. The setter can
        /// still replace it with null.
        /// </summary>
        private List<BillingDTO> _lstBilling = new List<BillingDTO>();
        public Guid CrpID
        {
            get { return _crpID; }
            set { _crpID = value; }
        }

        public Guid ContractID
        {
            get { return _contractID; }
            set { _contractID = value; }
        }

        public Guid RespPartyID
        {
            get { return _respPartyID; }
            set { _respPartyID = value; }
        }

        public int PatientID
        {
            get { return _patientID; }
            set { _patientID = value; }
        }

        public decimal NextMonthlyAmt
        {
            get { return _nextMonthlyAmt; }
            set { _nextMonthlyAmt = value; }
        }

        public DateTime NextMonthlyDate
        {
            get { return _nextMonthlyDate; }
            set { _nextMonthlyDate = value; }
        }

        public decimal PreviousMonthlyAmt
        {
            get { return _previousMonthlyAmt; }
            set { _previousMonthlyAmt = value; }
        }

        public DateTime PreviousMonthlyDate
        {
            get { return _previousMonthlyDate; }
            set { _previousMonthlyDate = value; }
        }

        public decimal LastPaymentAmt
        {
            get { return _lastPaymentAmt; }
            set { _lastPaymentAmt = value; }
        }

        public DateTime LastPaymentDate
        {
            get { return _lastPaymentDate; }
            set { _lastPaymentDate = value; }
        }

        public decimal TotalFee
        {
            get { return _totalFee; }
            set { _totalFee = value; }
        }

        public decimal InsAmt
        {
            get { return _insAmt; }
            set { _insAmt = value; }
        }

        public decimal ExpectedInsAmt
        {
            get { return _expectedInsAmt; }
            set { _expectedInsAmt = value; }
        }

        public decimal Unbilled
        {
            get { return _unbilled; }
            set { _unbilled = value; }
        }

        public decimal Balance
        {
            get { return _balance; }
            set { _balance = value; }
        }

        public decimal AmtDue
        {
            get { return _amtDue; }
            set { _amtDue = value; }
        }

        public decimal[] PastDue
        {
            get { return _pastDue; }
            set { _pastDue = value; }
        }

        public decimal MonthlyAmt
        {
            get { return _monthlyAmt; }
            set { _monthlyAmt = value; }
        }

        public short Months
        {
            get { return _months; }
            set { _months = value; }
        }

        public decimal AdjInitialAmt
        {
            get { return _adjInitialAmt; }
            set { _adjInitialAmt = value; }
        }

        public DateTime AdjInitialDate
        {
            get { return _adjInitialDate; }
            set { _adjInitialDate = value; }
        }

        public Guid RsiId
        {
            get { return _rsiId; }
            set { _rsiId = value; }
        }

        public string InsName
        {
            get { return _insName; }
            set { _insName = value; }
        }

        public string Coverage
        {
            get { return _coverage; }
            set { _coverage = value; }
        }

        public List<BillingDTO> LstBilling
        {
            get { return _lstBilling; }
            set { _lstBilling = value; }
        }
    }
}
