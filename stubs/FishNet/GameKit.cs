// Stand-in for GameKit.Dependencies.Utilities (shipped with FishNet): Arrays.Shuffle.
using System.Collections.Generic;

namespace GameKit.Dependencies.Utilities
{
    public static class Arrays
    {
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
