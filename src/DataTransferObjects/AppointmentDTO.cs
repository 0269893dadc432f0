/*
 * Carries one appointment record that Program reads with OrthoDL.GetAppointments and passes to
 * SesameDL.InsertAllAppointment. Numeric and date fields start at their type's MinValue and the ID
 * starts at Guid.Empty, so an unassigned field can be told apart from a real zero.
 */
using System;

namespace SesameIntegrator.DataTransferObjects
{
    internal class AppointmentDTO
    {
        private Guid _apptID = Guid.Empty;
        private int _patientID = int.MinValue;
        private short _officeID = short.MinValue;
        private DateTime _apptDate = DateTime.MinValue;
        private DateTime _startTime = DateTime.MinValue;
        /// <summary>
        /// Proc is created non-null, so callers can set Proc.ProcID without a check. The
        /// appointment has its own Duration apart from Proc.Duration, and nothing here keeps the
        /// two in step.
        /// </summary>
        private ProcDTO _proc = new ProcDTO();
        private short _duration = short.MinValue;
        private string _status = string.Empty;
        private int _doctorID = int.MinValue;
        public Guid ApptID
        {
            get { return _apptID; }
            set { _apptID = value; }
        }

        public int PatientID
        {
            get { return _patientID; }
            set { _patientID = value; }
        }

        public short OfficeID
        {
            get { return _officeID; }
            set { _officeID = value; }
        }

        public DateTime ApptDate
        {
            get { return _apptDate; }
            set { _apptDate = value; }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        public ProcDTO Proc
        {
            get { return _proc; }
            set { _proc = value; }
        }

        public short Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public int DoctorID
        {
            get { return _doctorID; }
            set { _doctorID = value; }
        }
    }
}
