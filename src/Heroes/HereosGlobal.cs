/*
 * Holds one static, mutable server name string in the Heroes namespace.
 */
using UnityEngine;

namespace Heroes
{
    public class HereosGlobal {

        public HereosGlobal() { }

        public static string SERVER_NAME = "server_pr";
    }
}
