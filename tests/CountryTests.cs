/*
 * xUnit tests of the IP-to-country library. They cover address-to-number conversion, the rule that
 * a range's start may not exceed its end, the ordering of entries, lookups by address and by exact
 * entry, and a save/load round trip through a temporary file.
 */
using System;
using System.IO;
using System.Net;
using IP_to_Country_Lib;
using Xunit;

namespace IP_to_Country_Lib.Tests
{
    public class CountryTests
    {
        /// <summary>
        /// Adds France before Australia so tests can see whether the collection reorders entries by
        /// range start.
        /// </summary>
        private static CountryCollection MakeCollection()
        {
            CountryCollection countries = new CountryCollection();
            countries.Add(new Country(300, 400, "FR", "FRA", "FRANCE"));
            countries.Add(new Country(100, 200, "AU", "AUS", "AUSTRALIA"));
            return countries;
        }

        [Fact]
        public void IpToLongConvertsAddressesAndRefusesOthers()
        {
            Assert.Equal(16909060, IpConvertHelper.IpToLong("1.2.3.4"));
            Assert.Equal(16909060, IpConvertHelper.IpToLong(IPAddress.Parse("1.2.3.4")));
            // The highest address gives 4294967295, beyond the int range.
            Assert.Equal(4294967295, IpConvertHelper.IpToLong("255.255.255.255"));
            Assert.Throws<FormatException>(() => IpConvertHelper.IpToLong("not an address"));
        }

        [Fact]
        public void RangeWithFromAboveToIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new IPRangeEntity(2, 1));
            Assert.Throws<ArgumentException>(
                () => new IPRangeEntity(IPAddress.Parse("1.2.3.5"), IPAddress.Parse("1.2.3.4")));
            IPRangeEntity range = new IPRangeEntity(10, 20);
            // Each rejected change must leave the range untouched, as the final two asserts check.
            Assert.Throws<ArgumentException>(() => range.IPFrom = 21);
            Assert.Throws<ArgumentException>(() => range.IPTo = 9);
            Assert.Throws<ArgumentException>(() => range.SetRange(30, 25));
            Assert.Equal(10, range.IPFrom);
            Assert.Equal(20, range.IPTo);
        }

        [Fact]
        public void AddKeepsEntriesOrderedByRangeStart()
        {
            CountryCollection countries = MakeCollection();
            // A range starting before both existing ones must come first, giving starts 0, 100,
            // 300.
            countries.Add(new Country(0, 50, "US", "USA", "UNITED STATES"));
            Assert.Equal(new long[] { 0, 100, 300 },
                countries.SelectAll().ConvertAll(country => country.IPFrom).ToArray());
        }

        [Fact]
        public void SelectSingleFindsCountryOfAddress()
        {
            CountryCollection countries = new CountryCollection();
            countries.Add(new Country(IPAddress.Parse("1.0.0.0"), IPAddress.Parse("1.0.0.255"),
                "AU", "AUS", "AUSTRALIA"));
            Assert.Equal("AU", countries.SelectSingle(IPAddress.Parse("1.0.0.0")).CountryCode2);
            Assert.Equal("AU", countries.SelectSingle(IPAddress.Parse("1.0.0.255")).CountryCode2);
            Assert.Equal("AU", countries.SelectSingle(16777300).CountryCode2);
            Assert.Null(countries.SelectSingle(IPAddress.Parse("1.0.1.0")));
            // A null address yields null rather than an exception.
            Assert.Null(countries.SelectSingle((IPAddress)null));
        }

        [Fact]
        public void SelectSingleFindsExactEntryOnly()
        {
            CountryCollection countries = MakeCollection();
            Assert.Equal("FRANCE", countries.SelectSingle(300, 400, "FR", "FRA", "FRANCE").CountryName);
            // All five values must match, so a different name alone finds nothing.
            Assert.Null(countries.SelectSingle(300, 400, "FR", "FRA", "GERMANY"));
        }

        [Fact]
        public void SaveToFileAndLoadFromFileRoundTrip()
        {
            string path = Path.GetTempFileName();
            try
            {
                CountryCollection saved = MakeCollection();
                saved.Add(new Country(500, 600, "KR", "KOR", "KOREA, REPUBLIC OF"));
                saved.SaveToFile(path);
                CountryCollection loaded = new CountryCollection();
                // This US entry is gone after loading, and the count is 3, so loading replaces the
                // contents rather than appending.
                loaded.Add(new Country(0, 50, "US", "USA", "UNITED STATES"));
                loaded.LoadFromFile(path);
                Assert.Equal(3, loaded.SelectAll().Count);
                Assert.NotNull(loaded.SelectSingle(500, 600, "KR", "KOR", "KOREA, REPUBLIC OF"));
                Assert.NotNull(loaded.SelectSingle(100, 200, "AU", "AUS", "AUSTRALIA"));
                Assert.NotNull(loaded.SelectSingle(300, 400, "FR", "FRA", "FRANCE"));

                File.WriteAllText(path, "\"16777216\",\"16777471\",\"AU\",\"AUS\",\"AUSTRALIA\"\n");
                loaded.LoadFromFile(path);
                Assert.Equal("AUSTRALIA", loaded.SelectSingle(IPAddress.Parse("1.0.0.1")).CountryName);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
