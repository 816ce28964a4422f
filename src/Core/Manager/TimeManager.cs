using UnityEngine;

using System;

using Core;
namespace Core.Manager
{
    /// <summary>
    /// 时间类
    /// </summary>
    public class TimeManager
    {
        /// <summary>
        /// 开机时间
        /// </summary>
        private long _startupTime;

        /// <summary>
        /// 开机运行时间
        /// </summary>
        private float _startupRunTime;

        /// <summary>
        /// 时间
        /// </summary>
        private DateTime _gmt = new DateTime(1970, 01, 01);

        /// <summary>
        /// 构造
        /// </summary>
        private TimeManager()
        {
            // _instance is still null during the static initializer, so only later constructions
            // log this.
            if (_instance != null)
            {
                Debug.LogError("Error: Please use instance to get TimeManager.");
            }
        }

        /// <summary>
        /// 实例
        /// </summary>
        private static TimeManager _instance = new TimeManager();

        /// <summary>
        /// 开机时间
        /// </summary>
        public long startupTime
        {
            get
            {
                return _startupTime;
            }
        }

        /// <summary>
        /// 现在的毫秒数
        /// </summary>
        public long nowMillisecond
        {
            get
            {
                //这里的1000 代替 1*1000; 1是1秒;1*1000是1秒==1000毫秒 
                return ((int)((Time.realtimeSinceStartup - _startupRunTime) * 1000) + _startupTime);
            }
        }

        /// <summary>
        /// 现在的秒数
        /// </summary>
        public long nowSecond
        {
            get
            {
                // Both parts are truncated on their own. Example: startup 1,999 ms and 0.5 s
                // elapsed give 1 here, but nowMillisecond / 1000 gives 2.
                return (int)(Time.realtimeSinceStartup - _startupRunTime) + _startupTime / 1000L;
            }
        }


        /// <summary>
        /// 获取实例
        /// </summary>
        public static TimeManager instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// 设置事件毫秒数
        /// </summary>
        /// <param name="time"></param>
        public void SetStartupTime(long time)
        {
            // Until this runs both fields are 0, and now* report time since app start.
            _startupRunTime = Time.realtimeSinceStartup;
            _startupTime = time;
        }

        /// <summary>
        /// 从开机运行后的毫秒数
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public long GetMillisecondSinceStartup(long time)
        {
            return time - _startupTime;
        }

        /// <summary>
        /// 从开机运行后的秒数
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public long GetSecondSinceStartup(long time)
        {
            return (time - _startupTime) / 1000;
        }

        /// <summary>
        /// 获得景多少秒的时间
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public long GetNowSecondSince(long time)
        {
            return GetNowMillisecondSince(time) / 1000L;
        }

        /// <summary>
        /// 获得景多少毫秒的时间
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public long GetNowMillisecondSince(long time)
        {
            return nowMillisecond - time;
        }

        /// <summary>
        /// 服务器时间
        /// </summary>
        /// <returns></returns>
        public DateTime GetServerDateTime()
        {
            // One tick is 100 ns: seconds * 10,000,000 and ms * 10,000 give ticks.
            return new DateTime(_gmt.Ticks + ((long)((Time.realtimeSinceStartup - _startupRunTime) * 10000000) + _startupTime * 10000)).ToLocalTime();
        }

        /// <summary>
        /// 根据ms数返回dateTime
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public DateTime GetDateTime(long time)
        {
            // time is ms since the epoch. Example: 1000 gives 10,000,000 ticks, one second after
            // 1970-01-01 UTC.
            return new DateTime(_gmt.Ticks + time * 10000).ToLocalTime();
        }
    }
}
