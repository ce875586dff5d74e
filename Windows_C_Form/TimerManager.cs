namespace Windows_C_Form
{
    /// <summary>
    /// Holds the program's one poll timer, whose tick asks the device for its state. Whatever else
    /// talks on the device pipe stops it meanwhile.
    /// </summary>
    public class TimerManager
    {
        static protected TimerManager instance = null;
        static public TimerManager Instance
        {
            get
            {
                if (TimerManager.instance == null)
                {
                    TimerManager.instance = new TimerManager();
                }

                return TimerManager.instance;
            }
        }

        public System.Windows.Forms.Timer PollTimer { get; } = new System.Windows.Forms.Timer() { Interval = 1000 };

        private TimerManager()
        {

        }
    }
}
