/*
 * Holds the state of one game server, filled from a backslash-delimited status reply. The
 * constructor parses a reply that was already fetched and stores the ping it is given. refresh
 * sends a new status query through CSocket, times it and parses the answer into the same fields.
 * Parsing only overwrites fields whose keys appear in the reply, so values from an earlier reply
 * survive a refresh that omits them.
 */
using System;

namespace BF2AutoLoader
{
	
	public class CServeur
	{
		private string hostname, ip, gamever, mapname, gameType, bf2_os, bf2_tkmode;

		private int udpPort, hostport, numplayers, maxplayers, timelimit, roundtime, 
					bf2_spawntime, bf2_scorelimit, bf2_ticketratio, bf2_teamratio, bf2_mapsize;
		private bool password,bf2_dedicated,bf2_ranked,bf2_anticheat,bf2_autorec,bf2_voip,bf2_autobalanced,bf2_friendlyfire;
		private long pingudp;
		private string gamevariant;
		
		/// <summary>
		/// Parsing runs before the ping is stored, and a reply that fails to parse throws out of
		/// the constructor.
		/// </summary>
		public CServeur(string _ip,int _udpPort, string _InfosToConvert, long _ping)
		{
			fillUpClass(_ip,_udpPort,_InfosToConvert);
			pingudp=_ping;
		}

		public bool refresh()
		{
			// The start tick is held in pingudp itself, so the field holds a raw tick count while
			// the query is in flight.
			pingudp=System.DateTime.Now.Ticks;
			
			string s=CSocket.requestServerInfos(ip,udpPort,"\\status\\");
			// Ticks are 100 ns each, so a 50 ms wait (500,000 ticks) stores 25. The ping is
			// updated even when the query fails.
			pingudp = (System.DateTime.Now.Ticks - pingudp) / 20000;
			// On failure every other field keeps its last parsed value.
			if (s==null)
				return false;
			// Parse errors from fillUpClass are not caught here and reach the caller.
			fillUpClass(ip,udpPort,s);
			return true;
		}

		public bool isFull()
		{
			// This is an equality test only: a reply with empty player counts sets both to 0 and
			// reads as full.
			return maxplayers==numplayers;
		}

		public void fillUpClass(string _ip, int _udpPort, string _InfosToConvert)
		{
			ip=_ip;
			udpPort=_udpPort;

			//We split it
			string[] varsValues = _InfosToConvert.Split('\\');

			// and process each couple var=>value
			for(int i=1; i < varsValues.Length; i+=2)
			{
				// The reply begins with a backslash, so element 0 is empty and each key sits at an
				// odd index with its value after it: \hostname\A\numplayers\3 splits into empty,
				// hostname, A, numplayers, 3. Keys not listed fall through the switch. A last key
				// with no value after it makes varsValues[i+1] throw IndexOutOfRangeException.
				switch(varsValues[i])
				{
					case "hostname":
						hostname=varsValues[i+1];
						break;

					case "gamever":
						gamever=varsValues[i+1];
						break;
					case "mapname":
						mapname=varsValues[i+1];
						break;
					case "gametype":
						gameType=varsValues[i+1];
						break;
					case "numplayers":
						// An empty count reads as 0. Convert.ToInt16 throws on text that is not a
						// number and on values outside -32768..32767.
						if (varsValues[i+1]=="") numplayers=0; else numplayers=Convert.ToInt16(varsValues[i+1]);
						break;

					// Same empty-to-zero rule as numplayers.
					case "maxplayers":
						if (varsValues[i+1]=="") maxplayers=0; else maxplayers=Convert.ToInt16(varsValues[i+1]);
						break;

					case "password":
						// Only the exact text 0 gives false, and any other text, including an
						// empty value, gives true. The flags below follow the same rule.
						if (varsValues[i+1]=="0")
							password=false;
						else 
							password=true;
						break;
					case "timelimit":
						// There is no empty check here, so an empty value makes Convert.ToInt16
						// throw FormatException.
						timelimit=Convert.ToInt16(varsValues[i+1]);
						break;
					case "roundtime":
						roundtime=Convert.ToInt16(varsValues[i+1]);
						break;

					case "hostport":
						hostport=Convert.ToInt32(varsValues[i+1]);
						break;
					case "bf2_dedicated":
						if (varsValues[i+1]=="0")
							bf2_dedicated=false;
						else
							bf2_dedicated=true;
						break;
					case "bf2_ranked":
						if (varsValues[i+1]=="0")
							bf2_ranked=false;
						else
							bf2_ranked=true;
						break;
					case "bf2_anticheat":
						if (varsValues[i+1]=="0")
							bf2_anticheat=false;
						else
							bf2_anticheat=true;
						break;
					case "bf2_os":
						bf2_os=varsValues[i+1];
						break;
					case "bf2_autorec":
						if (varsValues[i+1]=="0")
							bf2_autorec=false;
						else
							bf2_autorec=true;
						break;
					case "bf2_voip":
						if (varsValues[i+1]=="0")
							bf2_voip=false;
						else
							bf2_voip=true;
						break;
					case "bf2_autobalanced":
						if (varsValues[i+1]=="0")
							bf2_autobalanced=false;
						else
							bf2_autobalanced=true;
						break;
					case "bf2_friendlyfire":
						if (varsValues[i+1]=="0")
							bf2_friendlyfire=false;
						else
							bf2_friendlyfire=true;
						break;
					case "bf2_tkmode":
						bf2_tkmode=varsValues[i+1];
						break;
					case "bf2_spawntime":
						// Keeps the text before the first dot, so 15.000000 becomes 15. A value
						// with no dot gives IndexOf -1, and Substring then throws
						// ArgumentOutOfRangeException.
						bf2_spawntime=Convert.ToInt16(varsValues[i+1].Substring(0,varsValues[i+1].IndexOf(".")));
						break;
					case "bf2_scorelimit":
						bf2_scorelimit=Convert.ToInt16(varsValues[i+1]);
						break;
					case "bf2_ticketratio":
						bf2_ticketratio=Convert.ToInt16(varsValues[i+1]);
						break;
					case "bf2_teamratio":
						// Same cut at the first dot as bf2_spawntime.
						bf2_teamratio=Convert.ToInt16(varsValues[i+1].Substring(0,varsValues[i+1].IndexOf(".")));
						break;
					case "bf2_mapsize":
						bf2_mapsize=Convert.ToInt16(varsValues[i+1]);
						break;
					case "gamevariant":
						gamevariant=varsValues[i+1];
						break;


				}
			}


		}

		//Getter and Setter 
		public string Hostname
		{
			get{return hostname;}
			set{hostname=value;}
		}

		public string Ip
		{
			get{return ip;}
			set{ip=value;}
		}

		public int Hostport
		{
			get{return hostport;}
			set{hostport=value;}
		}
		public int UdpPort
		{
			get{return udpPort;}
			set{udpPort=value;}
		}

		public string Gamever
		{
			get{return gamever;}
			set{gamever=value;}
		}
		public string Mapname
		{
			get{return mapname;}
			set{mapname=value;}
		}

		public string GameType
		{
			get{return gameType;}
			set{gameType=value;}
		}
		public int Numplayers
		{
			get{return numplayers;}
			set{numplayers=value;}
		}
		public int Maxplayers
		{
			get{return maxplayers;}
			set{maxplayers=value;}
		}
		public bool Password
		{
			get{return password;}
			set{password=value;}
		}
		public int Timelimit
		{
			get{return timelimit;}
			set{timelimit=value;}
		}

		public int Roundtime
		{
			get{return roundtime;}
			set{roundtime=value;}
		}

		public bool Bf2_dedicated
		{
			get{return bf2_dedicated;}
			set{bf2_dedicated=value;}
		}
		public bool Bf2_ranked
		{
			get{return bf2_ranked;}
			set{bf2_ranked=value;}
		}
		public bool Bf2_anticheat
		{
			get{return bf2_anticheat;}
			set{bf2_anticheat=value;}
		}
		public string Bf2_os
		{
			get{return bf2_os;}
			set{bf2_os=value;}
		}
		public bool Bf2_autorec
		{
			get{return bf2_autorec;}
			set{bf2_autorec=value;}
		}
		public bool Bf2_voip
		{
			get{return bf2_voip;}
			set{bf2_voip=value;}
		}
		public bool Bf2_autobalanced
		{
			get{return bf2_autobalanced;}
			set{bf2_autobalanced=value;}
		}

		public bool Bf2_friendlyfire
		{
			get{return bf2_friendlyfire;}
			set{bf2_friendlyfire=value;}
		}
		public string Bf2_tkmode
		{
			get{return bf2_tkmode;}
			set{bf2_tkmode=value;}
		}
		
		public int Bf2_spawntime
		{
			get{return bf2_spawntime;}
			set{bf2_spawntime=value;}
		}
		public int Bf2_scorelimit
		{
			get{return bf2_scorelimit;}
			set{bf2_scorelimit=value;}
		}
		public int Bf2_ticketratio
		{
			get{return bf2_ticketratio;}
			set{bf2_ticketratio=value;}
		}
		public int Bf2_teamratio
		{
			get{return bf2_teamratio;}
			set{bf2_teamratio=value;}
		}
		public int Bf2_mapsize
		{
			get{return bf2_mapsize;}
			set{bf2_mapsize=value;}
		}
		/// <summary>
		/// Holds elapsed ticks divided by 20000, taken from the constructor argument or from
		/// refresh.
		/// </summary>
		public long PingUDP
		{
			get{return pingudp;}
			set{pingudp=value;}
		}
		public string Gamevariant
		{
			get{return gamevariant;}
			set{gamevariant=value;}
		}
		
	}
}
