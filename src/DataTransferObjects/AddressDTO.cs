namespace SesameIntegrator.DataTransferObjects
{
    /// <summary>
    /// Holds one postal address. Every part defaults to an empty string, since the inserts read
    /// each part's Length.
    /// </summary>
    internal class AddressDTO
    {
        private string _country = string.Empty;
        private string _state = string.Empty;
        private string _city = string.Empty;
        private string _street = string.Empty;
        private string _zipCode = string.Empty;
        public string Country
        {
            get { return _country; }
            set { _country = value; }
        }

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }

        public string City
        {
            get { return _city; }
            set { _city = value; }
        }

        public string Street
        {
            get { return _street; }
            set { _street = value; }
        }

        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; }
        }
    }
}
