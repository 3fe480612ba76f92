/*
 * Holds four integer margins (left, right, top and bottom) as read-write properties over private
 * fields, with no validation, so any int value, including negatives, is stored exactly as given.
 */
namespace AlraLix
{
    public class Margini
    {
        private int left;

        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        private int right;

        public int Right
        {
            get { return right; }
            set { right = value; }
        }

        private int top;

        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        private int bottom;

        public int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }
    }
}
