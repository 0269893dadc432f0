/*
 * Carries one patient between the reader and the inserts as plain get/set properties over private
 * fields. Values that are never set keep sentinel defaults: int.MinValue for the ID,
 * DateTime.MinValue for the birth date and empty strings for text. A string part is therefore
 * never null unless a caller assigns null. Address and Phone start as fresh, empty objects, so
 * their parts can be set straight away.
 */
using System;

namespace SesameIntegrator.DataTransferObjects
{
    /// <summary>
    /// Holds one patient. Unlike RespPartyDTO, FullName is a stored value read from the source.
    /// </summary>
    internal class PatientDTO
    {
        /// <summary>
        /// int.MinValue, not zero, marks an ID that was never set.
        /// </summary>
        private int _patientID = int.MinValue;
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private string _fullName = string.Empty;
        private string _email = string.Empty;
        private DateTime _birthDate = DateTime.MinValue;
        private string _sex = string.Empty;
        private string _status = string.Empty;
        /// <summary>
        /// Each patient gets its own instance; assigning one AddressDTO to two patients would make
        /// them share every change.
        /// </summary>
        private AddressDTO _address = new AddressDTO();
        private PhoneDTO _phone = new PhoneDTO();
        public int PatientID
        {
            get { return _patientID; }
            set { _patientID = value; }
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

        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public DateTime BirthDate
        {
            get { return _birthDate; }
            set { _birthDate = value; }
        }

        public string Sex
        {
            get { return _sex; }
            set { _sex = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public AddressDTO Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public PhoneDTO Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }
    }
}
