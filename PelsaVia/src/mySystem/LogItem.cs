/*
 * Named timing record: setting EndTime recomputes Duration as EndTime minus StartTime, so
 * StartTime must be set first. A start of 2.0 and end of 5.5 give 3.5. A Duration set directly is
 * overwritten by the next EndTime.
 */
namespace PelsaVia.mySystem
{
    public class LogItem
    {
        double startTime;
        double endTime;
        double duration;
        string name;
        public double StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }
        public double EndTime
        {
            get { return endTime; }
            set { 
                endTime = value;
                duration = endTime - startTime;
            }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
