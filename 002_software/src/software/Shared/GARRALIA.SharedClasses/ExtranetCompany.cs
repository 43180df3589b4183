/*
 * Describes a company record from the extranet: an id, a role enum, name, address, phone and two
 * email addresses, all as plain get/set properties. ExtranetContact.LoadFromExtranetXml fills an
 * instance from XML attributes. Two read-only properties at the end build display strings from the
 * stored parts.
 */
using System;
using GARRALIA.SharedClasses.Enums;

namespace GARRALIA.SharedClasses
{
    public class ExtranetCompany
    {
        #region constructor

        public ExtranetCompany()
        {
        }

        #endregion

        #region local member variables

        private int m_Id;
        /// <summary>
        /// Stored without validation; ExtranetContact casts a raw integer to this enum, so values
        /// outside its defined members can appear.
        /// </summary>
        ExtranetCompanyRole m_CompanyRole;
        string m_Name;
        string m_Country;
        string m_Region;
        string m_Zip;
        string m_City;
        string m_AddressLine1;
        string m_AddressLine2;
        string m_Phone;
        string m_AdminEmail;
        string m_SupportEmail;

        #endregion

        #region getter/setter

        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public ExtranetCompanyRole CompanyRole
        {
            get { return m_CompanyRole; }
            set { m_CompanyRole = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string Country
        {
            get { return m_Country; }
            set { m_Country = value; }
        }

        public string Region
        {
            get { return m_Region; }
            set { m_Region = value; }
        }

        public string Zip
        {
            get { return m_Zip; }
            set { m_Zip = value; }
        }

        public string City
        {
            get { return m_City; }
            set { m_City = value; }
        }

        public string AddressLine1
        {
            get { return m_AddressLine1; }
            set { m_AddressLine1 = value; }
        }

        public string AddressLine2
        {
            get { return m_AddressLine2; }
            set { m_AddressLine2 = value; }
        }

        public string Phone
        {
            get { return m_Phone; }
            set { m_Phone = value; }
        }

        public string AdminEmail
        {
            get { return m_AdminEmail; }
            set { m_AdminEmail = value; }
        }

        public string SupportEmail
        {
            get { return m_SupportEmail; }
            set { m_SupportEmail = value; }
        }

        // parsed properties
        // and/or concatenated properties

        public string RegionAndCountry
        {
            // Joins with a comma and no space, so region "R" and country "C" give "R,C"; an empty
            // or null region returns the country alone, which may itself be null.
            get
            {
                if (string.IsNullOrEmpty(m_Region))
                    return m_Country;

                return m_Region + "," + m_Country;
            }
        }

        public string AddressLine1And2
        {
            // Puts the second address line after the platform newline; an empty or null second
            // line returns the first line alone.
            get
            {
                if (string.IsNullOrEmpty(m_AddressLine2))
                    return m_AddressLine1;

                return m_AddressLine1 + System.Environment.NewLine + m_AddressLine2;
            }
        }

        #endregion
    }
}
