/*
 * Describes a procedure by ID, name and duration. Program inserts each one from
 * OrthoDL.GetProcedures, and each AppointmentDTO embeds one.
 */
namespace SesameIntegrator.DataTransferObjects
{
    internal class ProcDTO
    {
        private int _procID = int.MinValue;
        private string _procName = string.Empty;
        private short _duration = short.MinValue;
        public int ProcID
        {
            get { return _procID; }
            set { _procID = value; }
        }

        public string ProcName
        {
            get { return _procName; }
            set { _procName = value; }
        }

        public short Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
    }
}
