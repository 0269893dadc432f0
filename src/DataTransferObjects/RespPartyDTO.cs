/*
 * Holds a responsible party's name, birth date, status, email, phone and address, plus the
 * cross-reference rows that tie the party to patients. Program prunes Rpx down to patients in the
 * download set and drops the party once that list is empty.
 */
using System;
using System.Collections.Generic;

namespace SesameIntegrator.DataTransferObjects
{
    internal class RespPartyDTO
    {
        private Guid _RespPartyID = Guid.Empty;
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private DateTime _birthDate = DateTime.MinValue;
        private string _status = string.Empty;
        private string _email = string.Empty;
        private PhoneDTO _phone = new PhoneDTO();
        private AddressDTO _address = new AddressDTO();
        /// <summary>
        /// Created empty, so a party with no links has a Count of 0 rather than a null list.
        /// </summary>
        private List<RespPartyXrefDTO> _rpx = new List<RespPartyXrefDTO>();
        public Guid RespPartyID
        {
            get { return _RespPartyID; }
            set { _RespPartyID = value; }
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

        public DateTime BirthDate
        {
            get { return _birthDate; }
            set { _birthDate = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        /// <summary>
        /// Joins first and last name with one space and trims, so a missing part leaves no stray
        /// space: "" and "Smith" give "Smith", and two empty names give "". Spaces inside the names
        /// are kept.
        /// </summary>
        public string FullName
        {
            get { return (_firstName + " " + _lastName).Trim(); }
        }

        public PhoneDTO Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        public AddressDTO Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public List<RespPartyXrefDTO> Rpx
        {
            get { return _rpx; }
            set { _rpx = value; }
        }
    }
}
