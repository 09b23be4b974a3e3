// Stand-in for the engine's matchmaker service (UnityEngine.Networking.Match), shared by the
// processes on this machine through one folder (setting STANDIN_MATCHMAKER, by default
// standin-matchmaker in the temp folder): a file a match, holding its name, port, current and
// maximum size and the server's process id. Matches of servers no longer running are dropped.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine.Networking.Match
{
    public enum NetworkID : ulong
    {
    }

    public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

    public class MatchInfo
    {
        internal string address;
        internal int port;
        internal NetworkID networkId;
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId;
        internal string name;
        internal int port;
        public int currentSize;
        public int maxSize;
    }

    public class NetworkMatch : MonoBehaviour
    {
        private static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("STANDIN_MATCHMAKER");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "standin-matchmaker");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        private static string FileOf(NetworkID id)
        {
            return Path.Combine(Folder, (ulong)id + ".match");
        }

        private static void Write(MatchInfoSnapshot m, int pid)
        {
            // written aside and moved in, so a process listing the matches never reads half a file
            string part = FileOf(m.networkId) + "." + pid;
            File.WriteAllLines(part, new[] { m.name, m.port.ToString(), m.currentSize.ToString(), m.maxSize.ToString(), pid.ToString() });
            File.Move(part, FileOf(m.networkId), true);
        }

        private static List<MatchInfoSnapshot> All()
        {
            List<MatchInfoSnapshot> found = new List<MatchInfoSnapshot>();
            foreach (string file in Directory.GetFiles(Folder, "*.match"))
            {
                try
                {
                    string[] l = File.ReadAllLines(file);
                    if (!Running(int.Parse(l[4])))
                    {
                        File.Delete(file);
                        continue;
                    }
                    found.Add(new MatchInfoSnapshot
                    {
                        networkId = (NetworkID)ulong.Parse(Path.GetFileNameWithoutExtension(file)),
                        name = l[0], port = int.Parse(l[1]), currentSize = int.Parse(l[2]), maxSize = int.Parse(l[3])
                    });
                }
                catch (Exception)
                {
                }
            }
            return found;
        }

        private static bool Running(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>The server's port (when not 0) and current size, kept in its match's file.</summary>
        internal static void Update(NetworkID id, int port, int currentSize)
        {
            MatchInfoSnapshot m = All().FirstOrDefault(x => x.networkId == id);
            if (m == null) return;
            if (port != 0) m.port = port;
            m.currentSize = currentSize;
            Write(m, Environment.ProcessId);
        }

        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            MatchInfoSnapshot m = new MatchInfoSnapshot
            {
                networkId = (NetworkID)(ulong)(DateTime.UtcNow.Ticks + Environment.ProcessId), name = matchName, currentSize = 0, maxSize = (int)matchSize
            };
            Write(m, Environment.ProcessId);
            Debug.Log("[matchmaker] created " + matchName + " for " + matchSize);
            // The callback runs before this call returns and always gets the loopback address,
            // unlike Unity, whose matchmaker answers later from a coroutine with the address of a
            // relay server. The advertise flag, password, client addresses, Elo score and request
            // domain are not used.
            callback(true, string.Empty, new MatchInfo { address = "127.0.0.1", networkId = m.networkId });
        }

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults,
            int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            // The password filter, Elo target and request domain are not used, and the callback
            // runs at once. Only matches whose server has stored a port other than 0 are listed,
            // so a match just created by CreateMatch is left out until NetworkServer.Listen
            // records its port.
            callback(true, string.Empty, All().Where(m => m.name.Contains(matchNameFilter) && m.port != 0)
                .Skip(startPageNumber * resultPageSize).Take(resultPageSize).ToList());
        }

        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress,
            int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            MatchInfoSnapshot m = All().FirstOrDefault(x => x.networkId == netId);
            // The password is not checked here, and joining does not change the stored size.
            if (m == null) callback(false, "no such match", null);
            else callback(true, string.Empty, new MatchInfo { address = "127.0.0.1", port = m.port, networkId = netId });
        }
    }
}
