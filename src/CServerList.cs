using System;
using System.Collections;

namespace BF2AutoLoader
{
	/// <summary>
	/// List of servers, also used to transfer data between thread
	/// </summary>
	public class CServerList
	{
		/// <summary>
		/// Stays null until Init is called; until then every member except ListDate throws
		/// NullReferenceException.
		/// </summary>
		private System.Collections.ArrayList serverList;
		private DateTime listDate;

		/// <summary>
		/// Create a new instance of the class CServerList, Init()
		/// must be called or nothing will works!
		/// </summary>
		public CServerList()
		{
		}
		
		/// <summary>
		/// Init the CServerList class
		/// </summary>
		public void Init()
		{
			// Calling Init again discards all entries.
			serverList = new ArrayList();
		}
		
		/// <summary>
		/// Add something in the server list
		/// </summary>
		/// <param name="toAdd">
		/// What you want to add in the serverList array
		/// </param>
		public void Add(object toAdd)
		{
			// There is no type check, so anything can be stored and readers must cast entries
			// themselves.
			this.serverList.Add(toAdd);
		}
		
		/// <summary>
		/// Remove a server in the serverList array at the specified index
		/// </summary>
		/// <param name="index">
		/// At which index you want to remove a server ?
		/// </param>
		public void RemoveAt(int index)
		{
			this.serverList.RemoveAt(index);
		}
		
		/// <summary>
		/// Passthru array for sending back information (used in thread)
		/// </summary>
		/// <param name="index">
		/// Index of the server in the serverList array (the original
		/// request ;)
		/// </param>
		/// <returns>
		/// Return in the specified index in the array
		/// </returns>
		public object this[int index]
		{
			get { return this.serverList[index]; }
			set { this.serverList[index] = value; }
		}
		
		/// <summary>
		/// Passthru array for sending back an enumerator (used in thread)
		/// </summary>
		/// <returns>
		/// Enumerate the serverList array
		/// </returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return this.serverList.GetEnumerator();
		}
		
				
		#region "Properties"
		/// <summary>
		/// Passthru to the arraylist method Count
		/// </summary>
		/// <returns>
		/// Number of element(s) in the serverList array
		/// </returns>
		public int Count 
		{
			get { return this.serverList.Count; }
		}
		
		/// <summary>
		/// Setting this replaces the list that Count, the indexer and the enumerator use.
		/// </summary>
		public ArrayList ServerList
		{
			get { return this.serverList; }
			set { this.serverList = value; }
		}
		
		public DateTime ListDate
		{
			get { return this.listDate; }
			set { this.listDate = value; }
		}
		#endregion
		
	}
}
