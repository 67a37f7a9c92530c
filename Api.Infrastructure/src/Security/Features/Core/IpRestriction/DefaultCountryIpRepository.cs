using AspNetCoreRateLimit;
using System.Collections.Concurrent;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;
using System.Net;

namespace Api.Infrastructure.Security.Features.Core.IpRestriction
{
  /// <summary>
  /// Maps IPv4 addresses to country codes from a CSV of numeric ranges, loaded lazily once and
  /// cached per address.
  /// </summary>
  public class DefaultCountryIpRepository : ICountryIpRepository
  {
    private readonly ConcurrentDictionary<long, string> _ipCountryCache = new ConcurrentDictionary<long, string>();
    private List<CountryIpRange> _ipCountryList;
    private object lockObject = new object();

    public bool IpIsInCountries(IPAddress ip, params string[] countries)
    {
      // get the country from the ipaddress
      var result = GetIpCountry(ip);

      // iterate all the countries, returning true as soon as we have a match
      foreach (var country in countries)
      {
        // A null or blank lookup never matches, so unknown addresses are never in any country.
        if (!string.IsNullOrWhiteSpace(result))
        {
          if (country == result)
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Returns null when no range contains the address.
    /// </summary>
    public string GetIpCountry(IPAddress ip)
    {
      // populate the IPv4 data if we haven't done so already 
      EnsureDataPopulated();

      //first lets calculate the dword value for this ip address, we start with hard-coded '(address 3 * 0) + (address 2 * 256) + (address 1 * (256 ^ 2)) + (address 0 * (256 ^ 3))'
      // An IPv4 client of a dual-stack server arrives IPv4-mapped (::ffff:a.b.c.d).
      var bytes = (ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip).GetAddressBytes().Reverse().ToArray();

      var dword = 0L;
      for (var i = 0; i < bytes.Count(); i++)
      {
        dword += bytes[i] * (long)Math.Pow(256, i);
      }

      //next we see if it's in the cache
      if (_ipCountryCache.ContainsKey(dword))
      {
        return _ipCountryCache[dword];
      }

      // do a linq query to see if we can find a match
      var result = _ipCountryList
          .Where(x => x.StartNumber <= dword && x.EndNumber >= dword)
          .Select(x => x.Country).FirstOrDefault();

      //add to the cache
      try
      {
        // TryAdd keeps the first value when another request cached the same key first; both
        // values come from the same lookup.
        _ipCountryCache.TryAdd(dword, result);
      }
      catch
      {
        // can be dirty
      }

      return result;
    }

    /// <summary>
    /// Double-checked lock: the outer check avoids locking after the first load, the inner one
    /// stops two threads loading the file twice.
    /// </summary>
    private void EnsureDataPopulated()
    {
      if (_ipCountryList == null)
      {
        lock (lockObject)
        {
          // only populate if the cache is empty
          if (_ipCountryList == null)
          {
            // configure our reading parameters as we can't be sure of the format
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
              NewLine = Environment.NewLine,
              HasHeaderRecord = false
            };

            // open our country csv as a stream reader
            using (var textReader = new StreamReader(@"Security/IPCountry.csv"))
            using (var csv = new CsvReader(textReader, config))
            {
              // get all the records in one go and store them to the field on this class
              var records = csv.GetRecords<CountryIpRange>();
              // Published only after the whole file is read, so other threads never see a partial
              // list.
              _ipCountryList = records.ToList();
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Columns by position: start number, end number (both inclusive) and country code; the file has
  /// no header row.
  /// </summary>
  public class CountryIpRange
  {
    [CsvHelper.Configuration.Attributes.Index(0)]
    public long StartNumber { get; set; }

    [CsvHelper.Configuration.Attributes.Index(1)]
    public long EndNumber { get; set; }

    [CsvHelper.Configuration.Attributes.Index(2)]
    public string Country { get; set; }
  }
}
