/*
 * Lists HTTP request methods; None is the enum's default zero value.
 */
using UnityEngine;

namespace BelviMex.CoreClasses {
    public enum WwwVerb {
        None,
        GET,
        PUT,
        POST,
        DELETE,
        PATCH
    }
}
