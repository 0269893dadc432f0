namespace SesameIntegrator.DataTransferObjects
{
    /// <summary>
    /// Holds one staff member. FirstName is never read from the source, so it stays empty.
    /// </summary>
    internal class StaffDTO
    {
        private int _staffID = int.MinValue;
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        public int StaffID
        {
            get { return _staffID; }
            set { _staffID = value; }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }
    }
}
