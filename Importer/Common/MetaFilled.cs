/*
 * Holds the customer fields for an estimate, with "New Estimate" split into first and last name as
 * the placeholder and every other field empty.
 */
using System.Reflection;

namespace DorneRen.Common
{
    [Obfuscation(Exclude = false, Feature = "-rename")]
    public class MetaFilled
    {
        public string FullName = "New Estimate";
        public string FirstName = "New";
        public string LastName = "Estimate";
        public string Address = "";
        public string PhoneNum = "";
        public string ClaimNum = "";
        public string CreatedBy = "";
    }
}
