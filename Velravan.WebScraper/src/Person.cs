/*
 * Stores a person's id, name, role and job as strings that start empty, in a form XmlSerializer
 * can write and read.
 */
using System;
using System.Xml.Serialization;

namespace Velravan.WebScraper
{
    [Serializable]
    [XmlRoot]
    public class Person
    {
        /// <summary>
        /// The id comes first and the name second; role and job stay empty.
        /// </summary>
        public Person(string id, string name)
        {
            this.name = name;
            this.id = id;
        }

        /// <summary>
        /// XmlSerializer needs this constructor to create instances when reading.
        /// </summary>
        public Person()
        {
        }
        private string id = "";
        private string name = "";
        private string role = "";
        private string job = "";

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Role
        {
            get { return role; }
            set { role = value; }
        }

        public string Job
        {
            get { return job; }
            set { job = value; }
        }

        
    }
}
