/*
 * Abstract base for feed parsers. It gives them a date parser that never throws, because every
 * failure is caught and ends in a fallback time.
 */
namespace CyveNor.SocialReader.Parsers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public abstract class BaseParser : ISourceParser
  {
    public abstract IEnumerable<SocialActivity> Parse(SocialSource source, System.IO.Stream activityStream);

    protected static DateTime SafeParse(string dateString)
    {
      DateTime result;
      try
      {
        return DateTime.Parse(dateString);
      }
      catch
      {
        // When the plain parse fails, the current local time is kept as the fallback. A second
        // parse is then tried after swapping each time-zone pair from RunTimeRepository.TimeZones,
        // first element for second, in list order.
        result = DateTime.Now; // Fallback in case parsing fails
        try
        {
          dateString = RunTimeRepository.TimeZones.Aggregate(dateString, (current, timeZone) => current.Replace(timeZone[0], timeZone[1]));
          result = DateTime.Parse(dateString);
        }
        catch (Exception)
        { }
        return result;
      }
    }
  }
}
