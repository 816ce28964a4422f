namespace Core.Utilities
{
    using UnityEngine;

    /// <summary>
    /// 数学工具
    /// </summary>
    public class MathUtil
    {
        /// <summary>
        /// 转换成int
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static int Int(object o)
        {
            // A null argument gives 0 and a non-numeric string throws; a double 2.5 becomes 2
            // under banker's rounding.
            return System.Convert.ToInt32(o);
        }

        /// <summary>
        /// 转换成Float
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static float Float(object o)
        {
            // Rounds to two decimals: 3.14159 becomes 3.14.
            return (float)System.Math.Round(System.Convert.ToSingle(o), 2);
        }

        /// <summary>
        /// 转换成int64
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static long Long(object o)
        {
            return System.Convert.ToInt64(o);
        }

        /// <summary>
        /// 生成随机数
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static int Random(int min, int max)
        {
            // The upper bound is excluded: Random(0, 3) yields 0, 1 or 2.
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// 生成随机数
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static float Random(float min, float max)
        {
            // Unlike the int version, both bounds can be returned.
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// 是否是合法的数字
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsNumeric(string str)
        {
            if (str == null || str.Length == 0)    //验证这个参数是否为空
                return false;                           //是，就返回False
            for (int i = 0; i < str.Length; i++)
            {
                // Any Unicode numeric character passes, while '-' and '.' fail, so "-1" and "1.5"
                // are rejected.
                if (!char.IsNumber(str[i]))        //判断是不是数字
                    return false;                       //不是，就返回False
            }
            return true;                                 //是，就返回True
        }
    }
}
