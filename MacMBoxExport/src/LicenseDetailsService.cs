/*
 * Fetches the details of the licence activated on this machine and turns them into a
 * LicenseDetails record. Fetch reads the e-mail and key through Constants.class1Obj. It runs the
 * bundled helper with the details function name, both values and the product name as quoted
 * arguments, and hands the helper's standard output to Parse. Parse reads labelled lines first and
 * falls back to a single delimited row. Fetch then fills in the local e-mail and key where the
 * output lacked them, and turns the exit code into a message for the user. LicenseDetails also
 * masks the key for display and works out the days left from the expiry date.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace MacMBoxExport
{
	// Holds the licence details returned for the activated licence.
	public sealed class LicenseDetails
	{
		public string Email = string.Empty;
		public string LicenseKey = string.Empty;
		public string ActivationDate = string.Empty;
		public string ExpiryDate = string.Empty;
		public string DaysLeft = string.Empty;
		public string Status = string.Empty;
		public string TotalSeats = string.Empty;
		public string AvailableSeats = string.Empty;
		public string RawOutput = string.Empty;

		/// <summary>
		/// RawOutput is left out of this check, so text the parser could not map does not count as
		/// a value.
		/// </summary>
		public bool HasAnyValue
		{
			get {
				return !string.IsNullOrEmpty (Email)
					|| !string.IsNullOrEmpty (LicenseKey)
					|| !string.IsNullOrEmpty (ActivationDate)
					|| !string.IsNullOrEmpty (ExpiryDate)
					|| !string.IsNullOrEmpty (DaysLeft)
					|| !string.IsNullOrEmpty (Status)
					|| !string.IsNullOrEmpty (TotalSeats)
					|| !string.IsNullOrEmpty (AvailableSeats);
			}
		}

		// First/last characters are kept so the licence can be told apart,
		// but it is never shown whole.
		public string MaskedLicenseKey ()
		{
			string key = (LicenseKey ?? string.Empty).Trim ();
			if (key.Length == 0) {
				return string.Empty;
			}
			// Longer keys show more characters at each end. With 20 characters the result is 5
			// characters, then 10 stars, then 5. With 10 characters it is 3, then 4 stars, then 3.
			// With 4 characters visible is 1, and 4 <= 4, so the whole key becomes stars. At most
			// 12 stars are shown, so the masked text can be shorter than the key.
			int visible = key.Length >= 16 ? 5 : key.Length >= 10 ? 3 : 1;
			if (key.Length <= visible * 2 + 2) {
				return new string ('*', key.Length);
			}
			return key.Substring (0, visible) + new string ('*', Math.Min (12, key.Length - visible * 2)) + key.Substring (key.Length - visible);
		}

		// Days left may not come back in the response at all, so it is worked out from
		// the expiry date that was returned.
		public string ResolvedDaysLeft ()
		{
			string explicitValue = (DaysLeft ?? string.Empty).Trim ();
			if (explicitValue.Length > 0) {
				return explicitValue;
			}
			DateTime expiry;
			if (!TryParseDate (ExpiryDate, out expiry)) {
				return string.Empty;
			}
			// Both dates are taken at midnight, so the time of day does not matter. An expiry of
			// today gives 0, which is reported as expired; an expiry of tomorrow gives 1.
			int remaining = (int)Math.Ceiling ((expiry.Date - DateTime.Now.Date).TotalDays);
			return remaining > 0 ? remaining.ToString () : "0 (expired)";
		}

		public static bool TryParseDate (string value, out DateTime parsed)
		{
			parsed = DateTime.MinValue;
			if (string.IsNullOrWhiteSpace (value)) {
				return false;
			}
			string text = value.Trim ();
			// The exact patterns are tried first, and anything else goes to a general
			// invariant-culture parse. A string such as 03/04/2025 fits both a day-first and a
			// month-first pattern in this list.
			string[] formats = {
				"yyyy-MM-dd", "yyyy/MM/dd", "dd-MM-yyyy", "dd/MM/yyyy",
				"MM/dd/yyyy", "dd MMM yyyy", "yyyy-MM-dd HH:mm:ss",
				"yyyy-MM-ddTHH:mm:ss", "dd-MMM-yyyy"
			};
			if (DateTime.TryParseExact (text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)) {
				return true;
			}
			return DateTime.TryParse (text, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed);
		}
	}

	public static class LicenseDetailsService
	{
		public sealed class Result
		{
			public LicenseDetails Details;
			public int ExitCode = -1;
			public string ErrorMessage = string.Empty;
		}

		// Pulls the activated licence off this machine and asks the licence server for
		// its details.
		public static Result Fetch ()
		{
			// ExitCode starts at -1, so an early return before the helper runs leaves -1 and a
			// null Details.
			Result result = new Result ();
			try {
				string emailAddress = string.Empty;
				string licenseKey = string.Empty;
				string totalUser = string.Empty;

				// Constants.class1Obj must be set beforehand; if this call throws, the catch below
				// returns the generic error.
				Constants.class1Obj.ReadLicFromConfigFile (ref totalUser, ref emailAddress, ref licenseKey);

				emailAddress = (emailAddress ?? string.Empty).Trim ();
				licenseKey = (licenseKey ?? string.Empty).Trim ();
				// Without both values there is nothing to ask the server about, so the helper is
				// not run.
				if (emailAddress.Length == 0 || licenseKey.Length == 0) {
					result.ErrorMessage = "No activated licence was found on this computer. Activate the product first, then try again.";
					return result;
				}

				string arguments = ConstantsDll.MSAPPLICDETAILSFUNC + " "
					+ Quote (emailAddress) + " "
					+ Quote (licenseKey) + " "
					+ Quote (ConstantsDll.PRODUCTNAMELIC);

				string stdOut;
				// RunMsapp returns -1 when the helper cannot start, and Parse still runs on
				// whatever text came back, which may be empty.
				result.ExitCode = RunMsapp (arguments, out stdOut);
				result.Details = Parse (stdOut);

				// If the output carried no recognisable fields, still fill in what is known locally.
				bool gotAnything = result.Details != null && result.Details.HasAnyValue;
				if (result.Details != null) {
					if (string.IsNullOrEmpty (result.Details.Email)) {
						result.Details.Email = emailAddress;
					}
					if (string.IsNullOrEmpty (result.Details.LicenseKey)) {
						result.Details.LicenseKey = licenseKey;
					}
				}

				LogDll.WriteErrorLog (" LicenseDetails: msapp exit=" + result.ExitCode + " output length=" + (stdOut ?? string.Empty).Trim ().Length);

				// A non-zero exit code takes priority. With exit code 0, the last branch catches
				// output in which the parser found no field, even though the local fill-in has
				// since made HasAnyValue true.
				if (result.ExitCode != 0) {
					result.ErrorMessage = DescribeExitCode (result.ExitCode);
				} else if (result.Details == null || result.Details.HasAnyValue == false) {
					result.ErrorMessage = "The licence server did not return any details.";
				} else if (gotAnything == false) {
					result.ErrorMessage = "The licence server did not return any details.";
				}
			} catch (Exception e) {
				result.ErrorMessage = "Could not fetch the licence details.";
				LogDll.WriteErrorLog (string.Format ("{0} exception caught in LicenseDetailsService.Fetch", e));
			}
			return result;
		}

		static string DescribeExitCode (int code)
		{
			// The code -1 comes from RunMsapp itself when the helper cannot be started or throws;
			// other codes come from the helper, and unknown ones are shown with their number.
			switch (code) {
			case -1: return "The licence helper could not be started. Try reinstalling the product.";
			case 46: return "The licence server refused the request. If this continues, please contact support.";
			case 47: return "The licence server returned no details for this licence. Please contact support.";
			case 48: return "Could not read the licence details. Please contact support.";
			case 99: return "The licence server could not be reached. Check the internet connection and try again.";
			default: return "Could not fetch the licence details (code " + code + "). Please try again.";
			}
		}

		// Starts the bundled msapp helper and collects whatever it prints.
		static int RunMsapp (string arguments, out string output)
		{
			output = string.Empty;
			try {
				ProcessStartInfo startInfo = new ProcessStartInfo ();
				startInfo.FileName = ConstantsDll.efl;
				startInfo.Arguments = arguments;
				// Shell execution must be off for standard output to be redirected.
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				startInfo.CreateNoWindow = true;
				startInfo.WindowStyle = ProcessWindowStyle.Hidden;

				using (Process process = Process.Start (startInfo)) {
					if (process == null) {
						LogDll.WriteErrorLog (" LicenseDetails: msapp did not start");
						return -1;
					}
					// Read before WaitForExit so a full pipe buffer can never deadlock the wait.
					output = process.StandardOutput.ReadToEnd ();
					process.WaitForExit ();
					return process.ExitCode;
				}
			} catch (Exception e) {
				LogDll.WriteErrorLog (string.Format ("{0} exception caught in LicenseDetailsService.RunMsapp", e));
				return -1;
			}
		}

		// Strips double quotes before wrapping the value so a stray quote
		// cannot shift the arguments after it.
		static string Quote (string value)
		{
			// A null or empty value still becomes a pair of quotes, so the arguments after it keep
			// their positions. For example, ab"c becomes "abc".
			if (string.IsNullOrEmpty (value)) {
				return "\"\"";
			}
			return "\"" + value.Replace ("\"", string.Empty) + "\"";
		}

		// Accepts either "label: value" lines or a single delimited line
		// in a known column order.
		public static LicenseDetails Parse (string output)
		{
			// RawOutput keeps the helper's text even when no field is recognised; blank output
			// returns this otherwise empty record.
			LicenseDetails details = new LicenseDetails { RawOutput = output ?? string.Empty };
			if (string.IsNullOrWhiteSpace (output)) {
				return details;
			}

			bool assignedByLabel = false;
			string[] lines = output.Split (new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string rawLine in lines) {
				string line = rawLine.Trim ();
				if (line.Length == 0) {
					continue;
				}
				// The first ':' or '=' splits the label from the value, so later colons, as in a
				// time, stay in the value. A line that starts with a separator or has none is
				// skipped. For example, "Expiry Date : 2025-01-31" gives the label expirydate and
				// the value 2025-01-31.
				int separator = line.IndexOfAny (new char[] { ':', '=' });
				if (separator <= 0) {
					continue;
				}
				string label = NormalizeKey (line.Substring (0, separator));
				string value = line.Substring (separator + 1).Trim ();
				if (label.Length == 0) {
					continue;
				}
				// Only lines whose label Assign recognises count; a later line with the same label
				// overwrites the earlier value.
				if (Assign (details, label, value)) {
					assignedByLabel = true;
				}
			}

			// No labelled lines - fall back to the delimited layout.
			if (assignedByLabel == false) {
				// The fallback parses the whole output, not each line separately.
				ParseDelimited (output, details);
			}
			return details;
		}

		static void ParseDelimited (string output, LicenseDetails details)
		{
			// Pipe, tab and semicolon are tried first, and commas only when those give fewer than
			// two fields, so a comma inside a pipe-separated value is kept. For example,
			// "2024-01-01|2025-01-01|30|Active|5|3" fills all six fields in the order below.
			string[] fields = (output ?? string.Empty).Split (new char[] { '|', '\t', ';' });
			if (fields.Length < 2) {
				fields = (output ?? string.Empty).Split (new char[] { ',' });
			}
			// A single field cannot be told apart from unstructured text, so nothing is assigned.
			if (fields.Length < 2) {
				return;
			}
			for (int i = 0; i < fields.Length; i++) {
				fields [i] = fields [i].Trim ();
			}

			// Missing trailing columns come back empty through Field, so a two-column row sets
			// only the two dates.
			details.ActivationDate = Field (fields, 0);
			details.ExpiryDate = Field (fields, 1);
			details.DaysLeft = Field (fields, 2);
			details.Status = Field (fields, 3);
			details.TotalSeats = Field (fields, 4);
			details.AvailableSeats = Field (fields, 5);
		}

		static string Field (string[] fields, int index)
		{
			return index < fields.Length ? fields [index] : string.Empty;
		}

		static bool Assign (LicenseDetails details, string key, string value)
		{
			// Keys arrive already normalised, so each case is written in lower-case letters and
			// digits only; returning false lets Parse tell recognised lines from the rest.
			switch (key) {
			case "email":
			case "emailid":
			case "emailaddress":
			case "registeredemail":
				details.Email = value;
				return true;
			case "lickey":
			case "key":
			case "licensekey":
			case "licencekey":
			case "licensecode":
				details.LicenseKey = value;
				return true;
			case "activationdate":
			case "activateddate":
			case "activatedon":
			case "activated":
			case "purchasedate":
				details.ActivationDate = value;
				return true;
			case "expirydate":
			case "expirationdate":
			case "expireson":
			case "expiry":
			case "validtill":
			case "validupto":
				details.ExpiryDate = value;
				return true;
			case "daysleft":
			case "daysremaining":
			case "remainingdays":
				details.DaysLeft = value;
				return true;
			case "status":
			case "licensestatus":
			case "licencestatus":
			case "seatstatus":
				details.Status = value;
				return true;
			case "totalseats":
			case "totalseat":
			case "totallicense":
			case "totallicence":
			case "totallicenses":
			case "seats":
			case "licenseseats":
				details.TotalSeats = value;
				return true;
			case "availableseats":
			case "availableseat":
			case "freeseats":
			case "remainingseats":
			case "seatsavailable":
			case "unusedseats":
				details.AvailableSeats = value;
				return true;
			default:
				return false;
			}
		}

		static string NormalizeKey (string key)
		{
			if (string.IsNullOrEmpty (key)) {
				return string.Empty;
			}
			// Keeps letters and digits in lower case and drops spaces and punctuation. For
			// example, "E-mail Address" becomes emailaddress and "Licence Key" becomes licencekey.
			StringBuilder cleaned = new StringBuilder (key.Length);
			foreach (char c in key) {
				if (char.IsLetterOrDigit (c)) {
					cleaned.Append (char.ToLowerInvariant (c));
				}
			}
			return cleaned.ToString ();
		}
	}
}
