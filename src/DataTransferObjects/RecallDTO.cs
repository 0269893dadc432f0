/*
 * Holds one recall: its ID, patient, office and date. Program drops recalls whose PatientID is not
 * in the download set before inserting the rest.
 */
using System;

namespace SesameIntegrator.DataTransferObjects
{
    internal class RecallDTO
    {
        private Guid _recallID = Guid.Empty;
        /// <summary>
        /// IDs and the date start at MinValue or Guid.Empty to mark them as unset.
        /// </summary>
        private int _patientID = int.MinValue;
        private int _officeID = int.MinValue;
        private DateTime _recallDate = DateTime.MinValue;

        public Guid RecallID
        {
            get { return _recallID; }
            set { _recallID = value; }
        }

        public int PatientID
        {
            get { return _patientID; }
            set { _patientID = value; }
        }

        public int OfficeID
        {
            get { return _officeID; }
            set { _officeID = value; }
        }

        public DateTime RecallDate
        {
            get { return _recallDate; }
            set { _recallDate = value; }
        }
    }
}
