using System;

namespace BF2AutoLoader
{
	/// <summary>
	/// A server's object
	/// </summary>
	public class CServer
	{

        #region "Variables"

        /// <summary>
        /// Fields are only overwritten by keys present in a reply, so a reused object keeps earlier
        /// values for keys that are missing or fail to parse.
        /// </summary>
        private string hostname;
        private string ip;
        private int hostport;
        private int udpPort;
        private string gamever;
        private string mapname;
        private string gameType;
        private int numplayers;    // number of players
        private int maxplayers;    // max players
        private bool password;     // is it a password protected server?
        private int timelimit;     // time limit
        private int roundtime;     // round time
        private bool bf2_dedicated;  // is it dedicated
        private bool bf2_ranked;     // is it a ranked server
        private bool bf2_anticheat;  // is the server using anticheat
        private string bf2_os;       // operating system where the server is running on
        private bool bf2_autorec;
        private bool bf2_voip;
        private bool bf2_autobalanced;
        private bool bf2_friendlyfire;
        private string bf2_tkmode;
        private int bf2_spawntime;   // spawntime
        private int bf2_scorelimit;  // limit of points to win
        private int bf2_ticketratio; // reinforcement percent available in
                                    //  conquest.
        private int bf2_teamratio;   // some kind of ratio teams
        private int bf2_mapsize;     // default map size set on the server.
        /// <summary>
        /// Round-trip time of the last status query; see refresh for its unit.
        /// </summary>
        private long pingudp;
        private string gamevariant;        
        #endregion

        #region "Constructors"

        /// <summary>
        /// create a new instance of server with no parameters
        /// </summary>
        public CServer()
        {
        }

		/// <summary>
		/// Create a new instance of a server object with parameters directly.
		/// </summary>
		/// <param name="_ip">
		/// Ip of the server you want to request information
		/// </param>
		/// <param name="_udpPort">
		/// Udp port of the server (in battlefield 2 generally 29900)
		/// </param>
		/// <param name="_InfosToConvert">
		/// The string we got from QueryServer.exe. Infos are delimited by \
		/// </param>
		/// <param name="_ping">
		/// How much time did it took to make the request
		/// </param>
		public CServer(string _ip, int _udpPort, string _InfosToConvert, long _ping)
        {
            // The ping comes from the caller, not from the parsed reply.
            this.fillUpClass(_ip, _udpPort, _InfosToConvert);
            this.pingudp = _ping;
        }

        /// <summary>
        /// Create a new instance of a server object with parameters directly.
        /// </summary>
        /// <param name="_ip">
        /// Ip of the server you want to request information
        /// </param>
        /// <param name="_udpPort">
        /// Udp port of the server (in battlefield 2 generally 29900)
        /// </param>
        public CServer(string _ip, int _udpPort)
        {
            // Only the address is set; every other field keeps its default until refresh or
            // fillUpClass fills it.
            this.ip = _ip;
            this.udpPort = _udpPort;
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Refresh information of the server in his object
        /// </summary>
        /// <returns>
        /// False if the server could not be refreshed (server down or other)
        /// </returns>
        public bool refresh()
        {
            // Holds the start tick count for now; it becomes the elapsed value once the reply
            // arrives.
            this.pingudp = DateTime.Now.Ticks;
			string _serverInfos = CSocket.requestServerInfos(this.ip, this.udpPort, "\\status\\");
			// Ticks are 100 ns, so a reply after 1 s gives 10,000,000 / 20,000 = 500. The ping is
			// updated even when the query fails.
			this.pingudp = (DateTime.Now.Ticks - this.pingudp) / 20000;
            // A null reply (bad address, timeout, socket error) leaves all other fields unchanged.
            if (_serverInfos != null) {
                this.fillUpClass(this.ip, this.udpPort, _serverInfos);
                return true;
            } else
                return false;
        }

        /// <summary>
        /// Does the server is full or not
        /// </summary>
        /// <returns>
        /// True if the number of players on the server is equal to the maximum players number, else false
        /// </returns>
        public bool isFull()
        {
            // Only exact equality counts. A server whose reply lacked both counts, or left them
            // empty, has 0 of 0 and is reported full.
            if (this.maxplayers == this.numplayers)
                return true;    //full
            else
                return false;
        }
        
        
        /// <summary>
        /// Function that fills up the variables of this class
        /// </summary>
        /// <param name="_ip">
        /// Ip of the server
        /// </param>
        /// <param name="_udpPort">
        /// Udp port of the server (BF2)
        /// </param>
        /// <param name="_InfosToConvert">
        /// String that we have to convert (information from QueryServer)
        /// </param>
        public void fillUpClass(string _ip, int _udpPort, string _InfosToConvert)
        {
            this.ip = _ip;
            this.udpPort = _udpPort;
            // The reply starts with a backslash, so the first element is empty and keys sit at odd
            // indexes, each followed by its value. Example: "\hostname\abc\numplayers\3" splits
            // into "", "hostname", "abc", "numplayers", "3".
            string[] infos = _InfosToConvert.Split('\\');
            for (int i = 1; i < infos.Length; i += 2) {
                // Any failure for one key, such as a last key with no value or a non-numeric
                // number, is swallowed and parsing moves on to the next pair; that field keeps its
                // old value.
                try {
                    // Keys not listed here are ignored.
                    switch (infos[i]) {
                        case "hostname": this.hostname = infos[i + 1]; break;
                        case "gamever": this.gamever = infos[i + 1]; break;
                        case "mapname": this.mapname = infos[i + 1]; break;
                        case "gametype": this.gameType = infos[i + 1]; break;
                        // An empty count is read as 0 rather than failing the conversion.
                        case "numplayers": if (infos[i + 1] == "") this.numplayers = 0; else this.numplayers = Convert.ToInt32(infos[i + 1]); break;
                        case "maxplayers": if (infos[i + 1] == "") this.maxplayers = 0; else this.maxplayers = Convert.ToInt32(infos[i + 1]); break;
                        // Any value other than "0", including an empty one, means true. The bf2_
                        // flags below follow the same rule.
                        case "password": if (infos[i + 1] == "0") this.password = false; else this.password = true; break;
                        case "timelimit": this.timelimit = Convert.ToInt32(infos[i + 1]); break;
                        case "roundtime": this.roundtime = Convert.ToInt32(infos[i + 1]); break;
                        case "hostport": this.hostport = Convert.ToInt32(infos[i + 1]); break;
                        case "bf2_dedicated": if (infos[i + 1] == "0") this.bf2_dedicated = false; else this.bf2_dedicated = true; break;
                        case "bf2_ranked": if (infos[i + 1] == "0") this.bf2_ranked = false; else this.bf2_ranked = true; break;
                        case "bf2_anticheat": if (infos[i + 1] == "0") this.bf2_anticheat = false; else this.bf2_anticheat = true; break;
                        case "bf2_os": this.bf2_os = infos[i + 1]; break;
                        case "bf2_autorec": if (infos[i + 1] == "0") this.bf2_autorec = false; else this.bf2_autorec = true; break;
                        case "bf2_voip": if (infos[i + 1] == "0") this.bf2_voip = false; else this.bf2_voip = true; break;
                        case "bf2_autobalanced": if (infos[i + 1] == "0") this.bf2_autobalanced = false; else this.bf2_autobalanced = true; break;
                        case "bf2_friendlyfire": if (infos[i + 1] == "0") this.bf2_friendlyfire = false; else this.bf2_friendlyfire = true; break;
                        case "bf2_tkmode": this.bf2_tkmode = infos[i + 1]; break;
                        // Only the part before the decimal point is kept, so "15.000000" gives 15.
                        // A value without a point makes Substring throw, and the field keeps its
                        // old value.
                        case "bf2_spawntime": this.bf2_spawntime = Convert.ToInt32(infos[i + 1].Substring(0, infos[i + 1].IndexOf("."))); break;
                        case "bf2_scorelimit": this.bf2_scorelimit = Convert.ToInt32(infos[i + 1]); break;
                        case "bf2_ticketratio": this.bf2_ticketratio = Convert.ToInt32(infos[i + 1]); break;
                        // Same truncation as spawntime: "100.000000" gives 100.
                        case "bf2_teamratio": this.bf2_teamratio = Convert.ToInt32(infos[i + 1].Substring(0, infos[i + 1].IndexOf("."))); break;
                        case "bf2_mapsize": this.bf2_mapsize = Convert.ToInt32(infos[i + 1]); break;
                        case "gamevariant": this.gamevariant = infos[i + 1]; break;
                    }
                } catch {
                }
            }
        }
        #endregion

        #region "Properties"

        public string Hostname
        {
            get { return this.hostname; }
            set { this.hostname = value; }
        }

        public string Ip
        {
            get { return this.ip; }
            set { this.ip = value; }
        }

        public int Hostport
        {
            get { return this.hostport; }
            set { this.hostport = value; }
        }

        public int UdpPort
        {
            get { return this.udpPort; }
            set { this.udpPort = value; }
        }

        public string Gamever
        {
            get { return this.gamever; }
            set { this.gamever = value; }
        }

        public string Mapname
        {
            get { return this.mapname; }
            set { this.mapname = value; }
        }

        public string GameType
        {
            get { return this.gameType; }
            set { this.gameType = value; }
        }

        public int Numplayers
        {
            get { return this.numplayers; }
            set { this.numplayers = value; }
        }

        public int Maxplayers
        {
            get { return this.maxplayers; }
            set { this.maxplayers = value; }
        }

        /// <summary>
        /// LaunchGame uses this to decide whether to send the stored password.
        /// </summary>
        public bool Password
        {
            get { return this.password; }
            set { this.password = value; }
        }

        public int Timelimit
        {
            get { return this.timelimit; }
            set { this.timelimit = value; }
        }

        public int Roundtime
        {
            get { return this.roundtime; }
            set { this.roundtime = value; }
        }

        public bool Bf2_dedicated
        {
            get { return this.bf2_dedicated; }
            set { this.bf2_dedicated = value; }
        }

        public bool Bf2_ranked
        {
            get { return this.bf2_ranked; }
            set { this.bf2_ranked = value; }
        }

        public bool Bf2_anticheat
        {
            get { return this.bf2_anticheat; }
            set { this.bf2_anticheat = value; }
        }

        public string Bf2_os
        {
            get { return this.bf2_os; }
            set { this.bf2_os = value; }
        }

        public bool Bf2_autorec
        {
            get { return this.bf2_autorec; }
            set { this.bf2_autorec = value; }
        }

        public bool Bf2_voip
        {
            get { return this.bf2_voip; }
            set { this.bf2_voip = value; }
        }

        public bool Bf2_autobalanced
        {
            get { return this.bf2_autobalanced; }
            set { this.bf2_autobalanced = value; }
        }

        public bool Bf2_friendlyfire
        {
            get { return this.bf2_friendlyfire; }
            set { this.bf2_friendlyfire = value; }
        }

        public string Bf2_tkmode
        {
            get { return this.bf2_tkmode; }
            set { this.bf2_tkmode = value; }
        }

        public int Bf2_spawntime
        {
            get { return this.bf2_spawntime; }
            set { this.bf2_spawntime = value; }
        }

        public int Bf2_scorelimit
        {
            get { return this.bf2_scorelimit; }
            set { this.bf2_scorelimit = value; }
        }

        public int Bf2_ticketratio
        {
            get { return this.bf2_ticketratio; }
            set { this.bf2_ticketratio = value; }
        }

        public int Bf2_teamratio
        {
            get { return this.bf2_teamratio; }
            set { this.bf2_teamratio = value; }
        }

        public int Bf2_mapsize
        {
            get { return this.bf2_mapsize; }
            set { this.bf2_mapsize = value; }
        }

        /// <summary>
        /// Set by refresh or the four-argument constructor; never taken from the reply text.
        /// </summary>
        public long PingUDP
        {
            get { return this.pingudp; }
            set { this.pingudp = value; }
        }

        public string Gamevariant
        {
            get { return this.gamevariant; }
            set { this.gamevariant = value; }
        }
        #endregion
    }
}
