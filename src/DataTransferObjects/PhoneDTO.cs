namespace SesameIntegrator.DataTransferObjects
{
    /// <summary>
    /// Holds the phone numbers of a patient or responsible party, one per type. An empty string
    /// means there is no number of that type.
    /// </summary>
    internal class PhoneDTO
    {
        private string _home = string.Empty;
        private string _work = string.Empty;
        private string _mobile = string.Empty;
        private string _other = string.Empty;
        public string Home
        {
            get { return _home; }
            set { _home = value; }
        }

        public string Work
        {
            get { return _work; }
            set { _work = value; }
        }

        public string Mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }

        public string Other
        {
            get { return _other; }
            set { _other = value; }
        }
    }
}
