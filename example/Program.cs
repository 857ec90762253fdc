/*
 * Command-line lookup: loads the country range file named by the first argument, then takes each
 * later argument in turn, parses it as an IPv4 address and prints the codes and name of the
 * country whose range holds it. Bad input or a missing match prints a message and moves on to the
 * next argument.
 */
using System;
using System.Net;
using System.Net.Sockets;
using IP_to_Country_Lib;

namespace IP_to_Country_Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // Needs the file plus at least one address.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- FILE IP [IP ...]");
                return;
            }
            CountryCollection countries = new CountryCollection();
            countries.LoadFromFile(args[0]);
            for (int i = 1; i < args.Length; i++)
            {
                IPAddress ip;
                // IPv6 text also parses successfully, so the family check is what rejects it.
                if (!IPAddress.TryParse(args[i], out ip) || ip.AddressFamily != AddressFamily.InterNetwork)
                {
                    Console.WriteLine(args[i] + ": not an IPv4 address");
                    continue;
                }
                Country country = countries.SelectSingle(ip);
                if (country == null)
                    Console.WriteLine(args[i] + ": no country holds this address");
                else
                    Console.WriteLine(args[i] + ": " + country.CountryCode2 + " " +
                        country.CountryCode3 + " " + country.CountryName);
            }
        }
    }
}
