/*
 * Represents one extranet contact together with its company and user. The constructor creates
 * empty ExtranetCompany and ExtranetUser objects, and LoadFromExtranetXml overwrites the contact
 * fields and both objects from one XML response, so Company and User are non-null unless a caller
 * assigns null. FullName and FullNameWithCompany build display strings from the loaded fields.
 */
using System;
using System.Xml;
using GARRALIA.SharedClasses.Enums;

namespace GARRALIA.SharedClasses
{
    public class ExtranetContact
    {
        #region constructor

        public ExtranetContact()
        {
            m_Company = new ExtranetCompany();
            m_User = new ExtranetUser();
        }

        /// <summary>
        /// Returns false only when the contact element or its id attribute is absent. Every other
        /// node and attribute is read unconditionally: a missing one makes GetNamedItem return null
        /// and the .Value access throw, and a non-numeric number throws from Convert.ToInt32.
        /// Fields are assigned in order, so a throw partway leaves the earlier ones already
        /// changed.
        /// </summary>
        public bool LoadFromExtranetXml(XmlDocument _xml)
        {
            XmlNode contact = _xml.SelectSingleNode("/response/output/data/contact");
            if (contact != null && contact.Attributes.GetNamedItem("id") != null)
            {
                XmlNode user = _xml.SelectSingleNode("/response/output/data/contact/user");
                XmlNode company;
                // An assigned_company element takes precedence; the contact's company element is
                // used only when it is absent.
                if (_xml.SelectSingleNode("/response/output/data/contact/assigned_company") != null)
                    company = _xml.SelectSingleNode("/response/output/data/contact/assigned_company");
                else
                    company = _xml.SelectSingleNode("/response/output/data/contact/company");
                XmlNode country = _xml.SelectSingleNode("/response/output/data/contact/country");
                XmlNode region = _xml.SelectSingleNode("/response/output/data/contact/region");

                // CompanyId comes from the contact's own company_id attribute, so it can differ
                // from m_Company.Id when assigned_company was chosen.
                m_Id = System.Convert.ToInt32(contact.Attributes.GetNamedItem("id").Value);
                m_LastName = contact.Attributes.GetNamedItem("last_name").Value;
                m_FirstName = contact.Attributes.GetNamedItem("first_name").Value;
                m_CompanyId = System.Convert.ToInt32(contact.Attributes.GetNamedItem("company_id").Value);
                m_Email = contact.Attributes.GetNamedItem("email").Value;
                // Id, name and address come from whichever company element was chosen above, while
                // country and region come from their own elements under the contact.
                m_Company.Id = System.Convert.ToInt32(company.Attributes.GetNamedItem("id").Value);
                m_Company.Name = company.Attributes.GetNamedItem("name").Value;
                // The integer is cast straight to the enum, which accepts values that match no
                // defined member; the user group below is cast the same way.
                m_Company.CompanyRole = (ExtranetCompanyRole) System.Convert.ToInt32(company.Attributes.GetNamedItem("company_role_id").Value);
                m_Company.AddressLine1 = company.Attributes.GetNamedItem("address_line1").Value;
                m_Company.AddressLine2 = company.Attributes.GetNamedItem("address_line2").Value;
                m_Company.City = company.Attributes.GetNamedItem("city").Value;
                m_Company.Zip = company.Attributes.GetNamedItem("zipcode").Value;
                m_Company.Phone = company.Attributes.GetNamedItem("phone").Value;
                m_Company.AdminEmail = company.Attributes.GetNamedItem("admin_email").Value;
                m_Company.SupportEmail = company.Attributes.GetNamedItem("support_email").Value;
                m_Company.Country = country.Attributes.GetNamedItem("name").Value;
                m_Company.Region = region.Attributes.GetNamedItem("name").Value;
                m_User.Id = System.Convert.ToInt32(user.Attributes.GetNamedItem("id").Value);
                m_User.Username = user.Attributes.GetNamedItem("username").Value;
                m_User.UserGroup = (ExtranetUserGroup)System.Convert.ToInt32(user.Attributes.GetNamedItem("group_id").Value);
                return true;
            }

            return false;
        }

        #endregion

        #region local member variables

        private int m_Id;
        private int m_CompanyId;
        string m_FirstName;
        string m_LastName;
        string m_Email;
        ExtranetCompany m_Company;
        ExtranetUser m_User;

        #endregion

        #region getter/setter

        /// <summary>
        /// The extranet generated record id.
        /// </summary>
        public int Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        /// <summary>
        /// The company id of the company that owns the contact.
        /// </summary>
        public int CompanyId
        {
            get { return m_CompanyId; }
            set { m_CompanyId = value; }
        }

        /// <summary>
        /// The contacts first name.
        /// </summary>
        public string FirstName
        {
            get { return m_FirstName; }
            set { m_FirstName = value; }
        }

        /// <summary>
        /// The contacts last name.
        /// </summary>
        public string LastName
        {
            get { return m_LastName; }
            set { m_LastName = value; }
        }

        /// <summary>
        /// The contacts email address.
        /// </summary>
        public string Email
        {
            get { return m_Email; }
            set { m_Email = value; }
        }

        /// <summary>
        /// The company object the contact belongs to. Attention: The preferred service methods return the company of the logged in user.
        /// </summary>
        public ExtranetCompany Company
        {
            get { return m_Company; }
            set { m_Company = value; }
        }

        /// <summary>
        /// The user object. (Only the key setting (for submitting against extranet urls are available).
        /// </summary>
        public ExtranetUser User
        {
            get { return m_User; }
            set { m_User = value; }
        }

        public string FullName
        {
            get
            {
                // Null names concatenate as empty strings, so a missing first name gives a leading
                // space before the last name.
                return this.m_FirstName + " "  + this.m_LastName;
            }
        }

        public string FullNameWithCompany
        {
            get
            {
                // First name "A", last name "B" and company name "C" give "A B, C"; this throws if
                // Company was set to null.
                return this.FullName + ", " + this.Company.Name;
            }
        }

        #endregion
    }
}
