/*
 * Joins name parts into one space-separated full name, skipping blank or null parts and trimming
 * each, e.g. {" A ", "", "B"} gives "A B".
 */
using System;
using System.Linq;
using System.Text;

namespace MiteNo
{
    class EmployeeInfoHelper
    {
        public static string GetEmployeeFullName(string[] names)
        {
            //Example: SomeLastName FirstName Middle Name
            var builder = new StringBuilder();
            foreach (string name in names)
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }
                builder.Append(name.Trim());
                builder.Append(" ");
            }
            // The final Trim drops the space appended after the last part.
            return builder.ToString().Trim();
        }
    }
}
