/*
 * Builds formatted IDs for a batch of new records: an ID is Prefix plus FirstValue + index,
 * left-padded with zeros to MinDigits. Setting EClass fills an empty SequenceID with EClass +
 * "ID", so a SequenceID assigned later wins.
 */
namespace Oblatec.Core.DataAccess.Adapters
{
    public class CreatedIDs
    {
        private string _eClass;

        public string EClass
        {
            get { return _eClass; }
            set
            {
                _eClass = value;
                if (string.IsNullOrEmpty(this.SequenceID))
                {
                    this.SequenceID = value + "ID";
                }
            }
        }

        public string SequenceID { get; set; }

        public int FirstValue { get; set; }

        public int Count { get; set; }

        public int MinDigits { get; set; }

        public string Prefix { get; set; }

        /// <summary>
        /// For example, FirstValue 7, index 3, MinDigits 4 and Prefix "S" give "S0010".
        /// </summary>
        public string Get(int index)
        {
            var v = (this.FirstValue + index).ToString();
            while (v.Length < this.MinDigits)
            {
                v = "0" + v;
            }
            return this.Prefix + v;
        }
    }
}
