// Stand-in for the engine's matchmaker service (UnityEngine.Networking.Match): matches made by
// CreateMatch in this process, listed by name with their sizes and joined by id.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking.Match
{
    public enum NetworkID : ulong
    {
        Invalid = ulong.MaxValue
    }

    public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

    public class MatchInfo
    {
        public string address;
        public int port;
        public NetworkID networkId;
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId;
        public string name;
        public int currentSize;
        public int maxSize;
    }

    public class NetworkMatch : MonoBehaviour
    {
        private static readonly List<MatchInfoSnapshot> matches = new List<MatchInfoSnapshot>();

        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            MatchInfoSnapshot m = new MatchInfoSnapshot { networkId = (NetworkID)(ulong)(matches.Count + 1), name = matchName, currentSize = 1, maxSize = (int)matchSize };
            matches.Add(m);
            Debug.Log("[matchmaker] created " + matchName + " for " + matchSize);
            callback(true, string.Empty, new MatchInfo { address = "127.0.0.1", networkId = m.networkId });
        }

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults,
            int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            callback(true, string.Empty, matches.Where(m => m.name.Contains(matchNameFilter)).Skip(startPageNumber * resultPageSize).Take(resultPageSize).ToList());
        }

        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress,
            int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            MatchInfoSnapshot m = matches.FirstOrDefault(x => x.networkId == netId);
            if (m == null) callback(false, "no such match", null);
            else callback(true, string.Empty, new MatchInfo { address = "127.0.0.1", networkId = netId });
        }
    }
}
