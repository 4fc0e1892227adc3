/*
 * Plain data holder for one author row, filled by the list query and sent to clients; each public
 * property reads and writes its own private field.
 */
using System.ServiceModel;

namespace wcfDuplex.Model
{
    public class Author
    {
        int id;
        string firstName;
        string secondName;
        string address;
        string dob;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        public string SecondName
        {
            get { return secondName; }
            set { secondName = value; }
        }

        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        /// <summary>
        /// Holds the birth date as text that is already formatted, not as a DateTime.
        /// </summary>
        public string DOB
        {
            get { return dob; }
            set { dob = value; }
        }
    }
}
