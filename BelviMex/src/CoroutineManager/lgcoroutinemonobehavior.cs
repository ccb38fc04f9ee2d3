/*
 * Hosts a pooled coroutine and holds a link to its LgCoroutine wrapper, set when the coroutine
 * starts and cleared in Cleanup.
 */
using BelviMex;

namespace BelviMex.CoroutineManager
{
    public class LgCoroutineMonobehavior : UnityEngine.MonoBehaviour
    {
		internal LgCoroutine _Coroutine;
		
        public LgCoroutineMonobehavior() : base()
        {
			
        }
    }
}
