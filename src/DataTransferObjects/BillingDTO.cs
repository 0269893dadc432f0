/*
 * Holds one ledger transaction for a patient: date, amount, amount due, balance, ledger type and
 * description. ContractRespPartyDTO keeps a list of these in LstBilling.
 */
using System;

namespace SesameIntegrator.DataTransferObjects
{
    internal class BillingDTO
    {
        private Guid _billingID = Guid.Empty;
        /// <summary>
        /// PatientID and TransDate also use MinValue to mark them as unset.
        /// </summary>
        private int _patientID = int.MinValue;
        private DateTime _transDate = DateTime.MinValue;
        /// <summary>
        /// Money fields start at decimal.MinValue, not at zero as in ContractRespPartyDTO, so code
        /// that reads them must treat MinValue as unset before adding amounts together.
        /// </summary>
        private decimal _amt = decimal.MinValue;
        private string _ledgerType = string.Empty;
        private decimal _amtDue = decimal.MinValue;
        private string _description = string.Empty;
        private decimal _balance = decimal.MinValue;
        public Guid BillingID
        {
            get { return _billingID; }
            set { _billingID = value; }
        }

        public int PatientID
        {
            get { return _patientID; }
            set { _patientID = value; }
        }

        public DateTime TransDate
        {
            get { return _transDate; }
            set { _transDate = value; }
        }

        public decimal Amt
        {
            get { return _amt; }
            set { _amt = value; }
        }

        public string LedgerType
        {
            get { return _ledgerType; }
            set { _ledgerType = value; }
        }

        public decimal AmtDue
        {
            get { return _amtDue; }
            set { _amtDue = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public decimal Balance
        {
            get { return _balance; }
            set { _balance = value; }
        }
    }
}
