/*
 * A plain holder for a pin's integer Id and High value, with no checks or behaviour.
 */
namespace BraneRio
{
    public class Gpio_Pin{
        private int id;
        private int high;
        
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public int High
        {
            get { return high; }
            set { high = value; }
        }
    }
}
