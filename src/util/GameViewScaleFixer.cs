/*
 * Empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace mobi.garnodor.util
{
	public class GameViewScaleFixer : MonoBehaviour 
	{
	}
}
