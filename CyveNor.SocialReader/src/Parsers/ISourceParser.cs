/*
 * Turns a source's downloaded stream into activities.
 */
#region

using System.Collections.Generic;
using System.IO;

#endregion

namespace CyveNor.SocialReader.Parsers
{
    public interface ISourceParser
    {
        IEnumerable<SocialActivity> Parse(SocialSource source, Stream activityStream);
    }
}
