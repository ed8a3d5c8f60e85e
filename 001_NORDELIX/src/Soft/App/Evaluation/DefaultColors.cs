/*
 * Maps a channel index to one of sixteen fixed colors, cycling every sixteen indices.
 */
using Xamarin.Forms;

namespace NORDELIX.Soft.App.Evaluation
{
    public static class DefaultColors
    {
        public static Color Channel(int index)
        {
            Color color;
            // Index 17 gives 17 % 16 = 1, which is Green. A negative index leaves a negative
            // remainder, falls to default and gets Red.
            switch (index % 16)
            {
                default:
                case 0: color = Color.Red; break;
                case 1: color = Color.Green; break;
                case 2: color = Color.Blue; break;
                case 3: color = Color.Purple; break;
                case 4: color = Color.Lime; break;
                case 5: color = Color.Fuchsia; break;
                case 6: color = Color.Yellow; break;
                case 7: color = Color.Teal; break;
                case 8: color = Color.Aqua; break;
                case 9: color = Color.Navy; break;
                case 10: color = Color.LightGray; break;
                case 11: color = Color.Olive; break;
                case 12: color = Color.Maroon; break;
                case 13: color = Color.Gray; break;
                case 14: color = Color.Silver; break;
                case 15: color = Color.DarkGray; break;
            }

            return color;
        }
    };
}
