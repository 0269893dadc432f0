/*
 * Holds one office's ID, name, phone, website and address. Program reuses a single instance for
 * three InsertCompany calls and changes fields between the calls.
 */
namespace SesameIntegrator.DataTransferObjects
{
    internal class OfficeDTO
    {
        /// <summary>
        /// OfficeID is an int here but a short in AppointmentDTO.
        /// </summary>
        private int _officeID = int.MinValue;
        private string _name = string.Empty;
        private string _phone = string.Empty;
        private string _website = string.Empty;
        /// <summary>
        /// Address starts non-null, so Program can assign Address.Street and the other address
        /// fields directly.
        /// </summary>
        private AddressDTO _address = new AddressDTO();
        public int OfficeID
        {
            get { return _officeID; }
            set { _officeID = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        public string Website
        {
            get { return _website; }
            set { _website = value; }
        }

        public AddressDTO Address
        {
            get { return _address; }
            set { _address = value; }
        }
    }
}
