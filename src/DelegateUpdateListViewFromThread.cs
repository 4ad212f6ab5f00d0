/*
 * Declares two delegate types that each take one ArrayList and return nothing.
 */
using System.Collections;

namespace BF2AutoLoader
{
	public delegate void DelegateUpdateListViewFromThread(ArrayList server2Add);
	public delegate void DelegateUpdateListViewMainFromThread(ArrayList server2Add);
}
