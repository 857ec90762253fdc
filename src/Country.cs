using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace IP_to_Country_Lib
{
    public class IPRangeEntity
    {
        private long m_IPFrom;

        /// <summary>
        /// Each setter checks against the current value of the other end, and both start at 0 under
        /// the default constructor. Setting IPFrom to 5 first therefore throws, so set IPTo first.
        /// When moving a range, the order of the two sets matters, and SetRange avoids this.
        /// </summary>
        public long IPFrom 
        {
            get { return m_IPFrom; }
            set 
            { 
                if (value > m_IPTo)
                    throw new ArgumentException("'To' range value should be greater than 'From'");
                m_IPFrom = value; 
            }
        }

        private long m_IPTo;
        public long IPTo
        {
            get { return m_IPTo; }
            set
            {
                if (m_IPFrom > value)
                    throw new ArgumentException("'To' range value should be greater than 'From'");
                m_IPTo = value; 
            }
        }

        /// <summary>
        /// Leaves both ends at 0, which is a valid one-address range.
        /// </summary>
        public IPRangeEntity()
        {

        }

        /// <summary>
        /// Equal ends are accepted and describe a single address.
        /// </summary>
        public IPRangeEntity(long IpFrom, long IpTo)
        {
            m_IPFrom = IpFrom;
            m_IPTo = IpTo;
            if (m_IPFrom > m_IPTo)
                throw new ArgumentException("'To' range value should be greater than 'From'");
        }

        public IPRangeEntity(IPAddress From, IPAddress To)
        {
            m_IPFrom = IpConvertHelper.IpToLong(From);
            m_IPTo = IpConvertHelper.IpToLong(To);
            if (m_IPFrom > m_IPTo)
                throw new ArgumentException("'To' range value should be greater than 'From'");
        }

        public void SetRange(long From, long To)
        {
            if (From > To)
                throw new ArgumentException("'To' range value should be greater than 'From'");
            m_IPFrom = From;
            m_IPTo = To;
        }
    }

    public static class IpConvertHelper
    {
        public static long IpToLong(string IpAddress)
        {
            return IpToLong(IPAddress.Parse(IpAddress));
        }

        public static long IpToLong(IPAddress IpAddress)
        {
            return ConvertIpToLong(IpAddress.ToString());
        }

        private static long ConvertIpToLong(string IpAddress)
        {
            string[] IPparts = IpAddress.Split(".".ToCharArray());
            string CompleteDigit = string.Empty;
            foreach (string str in IPparts)
            {
                if (Convert.ToInt16(str) < 16)
                    CompleteDigit = CompleteDigit + "0" + Convert.ToInt16(str).ToString("x");
                else
                    CompleteDigit += Convert.ToInt16(str).ToString("x");
            }
            // Eight hex digits can reach 0xFFFFFFFF = 4294967295, which exceeds int, so the result
            // is parsed as Int64.
            return Int64.Parse(CompleteDigit, System.Globalization.NumberStyles.HexNumber);
        }
    }

    public class Country : IPRangeEntity
    {
        private string m_CountryCode2;
        public string CountryCode2
        {
            get { return m_CountryCode2; }
            set { m_CountryCode2 = value; }
        }
        private string m_CountryCode3;
        public string CountryCode3
        {
            get { return m_CountryCode3; }
            set { m_CountryCode3 = value; }
        }
        private string m_CountryName;
        public string CountryName
        {
            get { return m_CountryName; }
            set { m_CountryName = value; }
        }

        public Country(long IpFrom, long IpTo, string Code2, string Code3, string Name)
            : base(IpFrom, IpTo)
        {
            m_CountryCode2 = Code2;
            m_CountryCode3 = Code3;
            m_CountryName = Name;
        }

        public Country(IPAddress From, IPAddress To, string Code2, string Code3, string Name)
            : base(From, To)
        {
            m_CountryCode2 = Code2;
            m_CountryCode3 = Code3;
            m_CountryName = Name;        
        }
    }

    public class CountryCollection
    {
        /// <summary>
        /// SelectAll hands out this same list, so entries added through it skip the re-sort done in
        /// Add.
        /// </summary>
        private List<Country> m_Countries = new List<Country>();

        public List<Country> SelectAll()
        {
            return m_Countries;
        }

        public Country SelectSingle(IPAddress ip)
        {
            // Null and non-IPv4 addresses yield null before any conversion.
            if (ip == null || ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                return null;
            return SelectSingle(IpConvertHelper.IpToLong(ip));
        }

        public Country SelectSingle(long ip)
        {
            // A linear scan that returns the first containing range in list order, or null if none
            // matches. When ranges overlap, list order decides which one is returned.
            return m_Countries.Find(country => country.IPFrom <= ip && ip <= country.IPTo);
        }

        /// <summary>
        /// All five fields must match exactly; string comparison here is by value and
        /// case-sensitive.
        /// </summary>
        public Country SelectSingle(long IpFrom, long IpTo, string Code2, string Code3, string Name)
        {
            return m_Countries.Find(country => country.IPFrom == IpFrom &&
                IpTo == country.IPTo && Code2 == country.CountryCode2 &&
                Code3 == country.CountryCode3 && Name == country.CountryName);
        }

        public void Add(Country country)
        {
            m_Countries.Add(country);
            // The whole list is re-sorted by start after every add. List.Sort is unstable, so
            // entries with equal starts may change their relative order.
            m_Countries.Sort(new CountyComparer());
        }

        /// <summary>
        /// Existing entries are cleared first and file order is kept without sorting. If a line
        /// fails to parse, the exception leaves only the lines read before it in the list.
        /// </summary>
        public void LoadFromFile(string path)
        {
            using (System.IO.StreamReader reader = new System.IO.StreamReader(path))
            {
                if (m_Countries == null)
                    m_Countries = new List<Country>();
                else m_Countries.Clear();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Fields are split on commas outside quotes, so a quoted value may contain
                    // one. Each line needs at least five fields or the indexing throws.
                    string[] substr = System.Text.RegularExpressions.Regex.Split(line,
                        ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                    // Quotes become spaces and are then trimmed away, so "16777216" in quotes
                    // becomes 16777216. A quote inside a value is left as an inner space.
                    substr[0] = substr[0].Replace('"', ' ');
                    substr[0] = substr[0].Trim();
                    substr[1] = substr[1].Replace('"', ' ');
                    substr[1] = substr[1].Trim();
                    substr[2] = substr[2].Replace('"', ' ');
                    substr[2] = substr[2].Trim();
                    substr[3] = substr[3].Replace('"', ' ');
                    substr[3] = substr[3].Trim();
                    substr[4] = substr[4].Replace('"', ' ');
                    substr[4] = substr[4].Trim();

                    // Int64.Parse throws on a non-numeric start or end, such as a header line, and
                    // the constructor throws if start exceeds end.
                    m_Countries.Add(
                        new Country(Int64.Parse(substr[0]), Int64.Parse(substr[1]),
                        substr[2], substr[3], substr[4]));
                }
            }
        }

        /// <summary>
        /// Each record is written on one line in the quoted form that LoadFromFile reads, for
        /// example "1","255","XX","XXX","Name". StreamWriter replaces any existing file at the
        /// path.
        /// </summary>
        public void SaveToFile(string path)
        {
            if (m_Countries != null)
            {
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(path))
                {
                    foreach (Country country in m_Countries)
                    {
                        StringBuilder str = new StringBuilder();

                        str.Append("\"");
                        str.Append(country.IPFrom);
                        str.Append("\",\"");
                        str.Append(country.IPTo);
                        str.Append("\",\"");
                        str.Append(country.CountryCode2);
                        str.Append("\",\"");
                        str.Append(country.CountryCode3);
                        str.Append("\",\"");
                        str.Append(country.CountryName);
                        str.Append("\"");
                        writer.WriteLine(str.ToString());
                    }
                }
            }
        }
    }

    class CountyComparer : Comparer<Country>
    {
        /// <summary>
        /// Orders by range start only; records with the same start compare equal whatever their end
        /// or codes.
        /// </summary>
        public override int Compare(Country x, Country y)
        {
            if (x.IPFrom < y.IPFrom)
                return -1;
            if (x.IPFrom > y.IPFrom)
                return 1;
            return 0;
        }
    }
}
