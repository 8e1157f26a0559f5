// Stand-in for the decal libraries the game ships (namespaces ThreeEyedGames, Decalicious): plain types that draw nothing; not those libraries.
using UnityEngine;

namespace ThreeEyedGames
{
    public class Decal : Behaviour
    {
        public Material Material;
    }
}

namespace Decalicious
{
    public class DecaliciousRenderer { }
}
