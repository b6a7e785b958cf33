/*
 * Provides a string-keyed property bag for context objects and an IWin32Window wrapper for a
 * window found by caption. Values are stored as set. Get converts a stored string to the requested
 * type through that type's TypeDescriptor converter, and TryGet turns a missing key or any
 * conversion or cast failure into false. Disposing the context disposes each IDisposable value in
 * the bag and empties it, once. OutlookWin32Window reads a window object's Caption by late binding
 * and looks up the top-level window with that caption and a fixed class name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace QuabeLio.Contexts
{
    public abstract class OutlookContextBase : IOutlookContextBase, IDisposable
    {
        private bool _disposed;
        private readonly Dictionary<string, object> _bag = new Dictionary<string, object>();

        protected OutlookContextBase(){}

        public object this[string key]
        {
            // Throws KeyNotFoundException for a missing key; Contains or TryGet avoid that.
            get { return _bag[key]; }
            set { _bag[key] = value; }
        }

        public T Get<T>(string key)
        {
            var candidateValue = _bag[key];
            // Converts only when a string is stored and a non-string type is asked for: a stored
            // "42" with T as int goes through the Int32 converter and returns 42. A stored null
            // falls to the cast below, giving null for reference types and throwing
            // NullReferenceException for value types.
            if (candidateValue != null && candidateValue is String && typeof(T) != typeof(string))
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                return (T) converter.ConvertFromString((string)candidateValue);
            }

            return (T) _bag[key];
        }


        public bool TryGet<T>(string key, out T value)
        {
            // The value stays default(T) on every false return.
            value = default(T);
            if (!Contains(key))
                return false;

            try
            {
                value = Get<T>(key);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Contains(string key)
        {
            return _bag.ContainsKey(key);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes later calls do nothing; with disposing false, only the flag is
        /// set and bag values are left untouched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Disposes every IDisposable value stored, whoever created it; the bag is then
                    // emptied, so later reads throw KeyNotFoundException.
                    foreach (var item in _bag.Values)
                    {
                        if (item is IDisposable)
                            ((IDisposable)item).Dispose();
                    }

                    _bag.Clear();
                }

                _disposed = true;
            }
        }
    }

    internal class OutlookWin32Window : CriticalHandleZeroOrMinusOneIsInvalid, IWin32Window
    {
        public IntPtr Handle { get { return handle; } }

        public OutlookWin32Window(object windowObject)
        {

            if (windowObject == null)
                throw new ArgumentNullException("windowObject");

            // derive win32 window object
            string windowCaption = windowObject.GetType()
                                                    .InvokeMember("Caption", BindingFlags.GetProperty, null, windowObject, null)
                                                    .ToString();


            // FindWindow returns zero when no window matches, and this handle base type treats
            // zero as invalid.
            SetHandle(FindWindow("rctrl_renwnd32\0", windowCaption));
        }

        protected override bool ReleaseHandle()
        {
            // Releasing only marks the handle invalid; the window itself is not closed or
            // destroyed.
            if (!IsInvalid)
            {
                SetHandleAsInvalid();
                return true;
            }
            return false;
        }

        [DllImport("user32")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }

}
