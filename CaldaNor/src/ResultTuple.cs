/*
 * Holds a success flag and a message in a tuple that is replaced whole on each change; added
 * failure messages pile up one per line.
 */
#region namespaces

using System;

#endregion

namespace CaldaNor
{
    [Serializable]
    public class ResultTuple
    {
        public string Message
        {
            get { return result.Item2; }
        }

        private Tuple<bool, string> result;

        public ResultTuple()
        {
            // A default instance reports failure until replaced.
            this.result = new Tuple<bool, string>(false, "not initialized");
        }

        public ResultTuple(bool isOk, string msg)
        {
            this.result = new Tuple<bool, string>(isOk, msg);
        }

        public static ResultTuple CreateOkTuple()
        {
            return new ResultTuple(true, string.Empty);
        }

        public static ResultTuple CreateFailTuple(string msg)
        {
            return new ResultTuple(false, msg);
        }

        /// <summary>
        /// A null tuple throws.
        /// </summary>
        public static ResultTuple Create(Tuple<bool, string> tuple)
        {
            return new ResultTuple(tuple.Item1, tuple.Item2);
        }

        public bool IsOK()
        {
            return result.Item1;
        }

        public void AddFailMessage(string message)
        {
            string msg = result.Item2;

            // Messages "a" then "b" give "a\nb"; an empty start gives just "b".
            if (!string.IsNullOrEmpty(msg))
                msg += "\n";

            msg += message;

            // Adding any message marks the result failed, even an OK one.
            this.result = new Tuple<bool, string>(false, msg);
        }
    }
}
