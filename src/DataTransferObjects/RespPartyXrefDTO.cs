/*
 * Links a responsible party to one patient with a relation, a rank, two spouse-relation strings
 * and whether the party lives with the patient. RespPartyDTO holds a list of these in Rpx.
 */
using System;

namespace SesameIntegrator.DataTransferObjects
{
    internal class RespPartyXrefDTO
    {
        private Guid _rpxID = Guid.Empty;
        /// <summary>
        /// Program compares this PatientID with the download set when it prunes a party's links.
        /// </summary>
        private int _patientID = int.MinValue;
        private string _relation = string.Empty;
        /// <summary>
        /// Rank starts at short.MinValue and LivesWithPatient at false, so a link that was never
        /// assigned reads as not living with the patient.
        /// </summary>
        private short _rank = short.MinValue;
        private string _spouseRelation1 = string.Empty;
        private string _spouseRelation2 = string.Empty;
        private bool _livesWithPatient = false;
        public Guid RpxID
        {
            get { return _rpxID; }
            set { _rpxID = value; }
        }

        public int PatientID
        {
            get { return _patientID; }
            set { _patientID = value; }
        }

        public string Relation
        {
            get { return _relation; }
            set { _relation = value; }
        }

        public short Rank
        {
            get { return _rank; }
            set { _rank = value; }
        }

        public string SpouseRelation1
        {
            get { return _spouseRelation1; }
            set { _spouseRelation1 = value; }
        }

        public string SpouseRelation2
        {
            get { return _spouseRelation2; }
            set { _spouseRelation2 = value; }
        }

        public bool LivesWithPatient
        {
            get { return _livesWithPatient; }
            set { _livesWithPatient = value; }
        }
    }
}
