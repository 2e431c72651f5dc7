namespace Bralerio.Shared
{
    /// <summary>
    /// A named value handed from the business layer to the DAL.
    /// </summary>
    public class DBParameter
    {
        private string name = "";
        private object value = null;

        public DBParameter(string name, object value)
        {
            this.name = name;
            this.value = value;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
