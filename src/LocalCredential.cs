/*
 * Two plain data holders: one keeps a company login id, user name and password together, the other
 * a service's type, name and address. Each property stores and returns its value unchanged, with
 * no checks, so null or empty values pass through.
 */
using System;

namespace TelbeTia
{
    public class LocalCredential
    {
        private string _CompanyLoginId;
        private string _Username;
        private string _Password;

        public string CompanyLoginId
        {
            get { return _CompanyLoginId; }
            set { _CompanyLoginId = value; }
        }

        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

    }

    public class WebServiceSetting
    {
        private string _Type;
        private string _Name;
        private string _Url;

        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Kept as a plain string; nothing here checks that it forms a valid address.
        /// </summary>
        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }

    }
}
