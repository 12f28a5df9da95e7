/*
 * A plain holder for one contact's details: twelve string properties, each reading and writing its
 * own private field with no checks or conversion. The constructor sets nothing, so every property
 * returns null until it is assigned.
 */
namespace  MacMBoxExport
{
	public class ContactsClass
	{
		#region Variable Declaration

		string SL_NO;
		string FULL_NAME;
		string COMPANY;
		string EMAIL;
		string JOB_TITLE;
		string WEBPAGE_ADDRESS;
		string BUSINESS_ADDRESS;
		string BUSINESS_PHONE;
		string HOME_PHONE;
		string BUSINESS_FAX;
		string MOBILE_PHONE;
		string HOME_ADDRESS;
		#endregion

		public ContactsClass ()
		{
		}
		#region Properties
		/// <summary>
		/// The serial number is kept as text like every other field, so no numeric ordering or
		/// validation is applied here.
		/// </summary>
		public string SNo
		{
			get { return SL_NO; }
			set { SL_NO = value; }
		}
		public string FullName
		{
			get { return FULL_NAME; }
			set { FULL_NAME = value; }
		}
		public string Company
		{
			get { return COMPANY; }
			set { COMPANY = value; }
		}
		public string Email
		{
			get { return EMAIL;}
			set { EMAIL = value; }
		}
		public string JobTitle
		{
			get { return JOB_TITLE; }
			set { JOB_TITLE = value; }
		}
		public string WebPageAddress
		{
			get { return WEBPAGE_ADDRESS; }
			set { WEBPAGE_ADDRESS = value; }
		}
		public string BusinessAddress
		{
			get { return BUSINESS_ADDRESS; }
			set { BUSINESS_ADDRESS = value; }
		}
		public string BusinessPhoneNo
		{
			get { return BUSINESS_PHONE; }
			set { BUSINESS_PHONE = value; }
		}
		public string HomePhoneNo
		{
			get { return HOME_PHONE; }
			set { HOME_PHONE = value; }
		}
		public string BusinessFaxNo
		{
			get { return BUSINESS_FAX; }
			set { BUSINESS_FAX = value; }
		}
		public string MobilePhoneNo
		{
			get { return MOBILE_PHONE; }
			set { MOBILE_PHONE = value; }
		}
		public string HomeAddress
		{
			get { return HOME_ADDRESS; }
			set { HOME_ADDRESS = value; }
		}
		#endregion
	}
}
