/*
 * Drives a browser through a scripted sequence of BrowserInteraction steps and detects when the
 * scenario is finished. Setting Browser, allowed once, seeds cookies, hooks DocumentCompleted and
 * hands page script a host object. Execute then queues the subclass's steps and runs them one at a
 * time, each success starting the next. A step that reports a login is required is preceded by the
 * subclass's login step and then run again; any other failure ends the run with an error page.
 * Separately, every document load is checked with IsScenarioCompleted, which sets IsCompleted and
 * WasSuccessful and raises ScenarioCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Tallerel;
using Tallerel.Net;


namespace QuabeLio.Web
{
    public abstract class BrowserScenario
    {
        public delegate void Action<T1, T2, T3, T4, T5>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5);
        /// <summary>
        /// Returned by OnScenarioCompleted; only Success sets WasSuccessful, so Failure and
        /// InteractionRequired both count as unsuccessful.
        /// </summary>
        public enum CompletionStatus
        {
            Success,
            Failure,
            InteractionRequired
        }
        
        private IWebBrowser _browser = null;
        /// <summary>
        /// Pending steps, front first. The head is the running step and is removed only after it
        /// succeeds.
        /// </summary>
        private List<BrowserInteraction> _interactions = new List<BrowserInteraction>();
        /// <summary>
        /// Kept so the completion handler can be detached from the step that raised it.
        /// </summary>
        private BrowserInteraction _currentInteraction = null;
        /// <summary>
        /// The single host object given to page script. ExposeObjectForScripting adds methods to
        /// it, including ones added after the browser received it.
        /// </summary>
        private readonly DynamicScriptingObject _webBrowserExternal = new DynamicScriptingObject();
        /// <summary>
        /// Untyped key/value store that subclasses fill with StoreData and callers read with
        /// TryGetData.
        /// </summary>
        private readonly Hashtable _customData = new Hashtable();

        protected BrowserScenario()
        {
            this.SuppressJavaScriptErrors = true;
        }

        /// <summary>
        /// Raised from the document handler each time a loaded page passes IsScenarioCompleted.
        /// </summary>
        public event EventHandler ScenarioCompleted;
        /// <summary>
        /// Raised after each successful step, through OnInteractionCompleted.
        /// </summary>
        public event EventHandler InteractionCompleted;

        public bool IsCompleted
        {
            get;
            private set;
        }

        public bool WasSuccessful
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns the shared Default instance itself, so changing its properties affects every
        /// scenario that uses the default.
        /// </summary>
        public virtual BrowserWindowOptions PreferredWindowOptions
        {
            get { return BrowserWindowOptions.Default; }
        }
        
        public virtual bool Resizable
        {
            get { return true; }
        }

        public bool SuppressJavaScriptErrors { get; set; }

        /// <summary>
        /// Can be set only once, and never to null. The setter calls GetInitialCookies and wires
        /// the events and the scripting object right away, so those overrides run at assignment
        /// time, before Execute.
        /// </summary>
        internal protected IWebBrowser Browser
        {
            get { return _browser; }
            set
            {
                // A second assignment throws, even with the same instance.
                if (_browser != null)
                {
                    throw new Exception("A browser instance has already been associated with this BrowserScenario");
                }

                if (value == null)
                {
                    throw new ArgumentNullException("Browser");
                }

                _browser = value;

                // Set intitial cookies
                var allCookies = GetInitialCookies();
                foreach (Cookie cookie in allCookies)
                {
                    _browser.SetCookie(cookie);
                }

                // Attach event listeners!!!
                this.AttachEventListeners();
            }
        }

        /// <summary>
        /// Browser must be set first; otherwise _browser is null and this throws. Calling Execute
        /// again replaces the queue with a fresh copy of the steps.
        /// </summary>
        public void Execute()
        {
            // IsBrowsing stays false while scripted steps run. It becomes true when the queue
            // empties, when a step fails, or when a non-final page loads after the last step.
            _browser.IsBrowsing = false;

            _interactions = new List<BrowserInteraction>(this.GetBrowserInteractions());

            ExecuteNextInteraction();
        }

        /// <summary>
        /// By default no scenario is offered for a popup; subclasses can return one for the popup's
        /// URL.
        /// </summary>
        public virtual BrowserScenario OnPopupOpened(Uri url)
        {
            return null;
        }

        /// <summary>
        /// Returns false with default(T) when the key is absent or the stored value is not a T. A
        /// stored null gives true and null for a reference T; for a value T, unboxing the null
        /// throws, is caught, and gives false. A null key throws from ContainsKey.
        /// </summary>
        public bool TryGetData<T>(string key, out T value)
        {
            if (!_customData.ContainsKey(key))
            {
                value = default(T);
                return false;
            }

            try
            {
                value = (T)_customData[key];
                return true;
            }
            catch (Exception)
            {
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// The public methods the object's class declares become callable from page script;
        /// inherited ones such as GetType are not. A name added again replaces the earlier one.
        /// </summary>
        public void ExposeObjectForScripting(object objectForScripting)
        {
            foreach (var method in objectForScripting.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                _webBrowserExternal.AddMethod(method.Name, new MethodInvoker(objectForScripting, method));
            }
        }

        /// <summary>
        /// COM-visible IReflect implementation handed to the browser as its scripting object.
        /// Script sees only the methods registered in _methods, reported through GetMethods, and
        /// its calls arrive in InvokeMember. Field, property and member lists come back empty, and
        /// single-member lookups throw NotImplementedException.
        /// </summary>
        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.None)]
        public class DynamicScriptingObject : IReflect
        {
            readonly Dictionary<string, MethodInvoker> _methods = new Dictionary<string, MethodInvoker>();

            internal void AddMethod(string name, MethodInvoker value)
            {
                _methods[name] = value;
            }


            // Return the NotImplementedException for a message
            static Exception NotImplemented()
            {
                // Frame 1 is the caller of this helper, so the message names the unsupported
                // member, for example GetField.
                return new NotImplementedException(new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
            }

            public FieldInfo GetField(string name, BindingFlags bindingAttr)
            {
                throw NotImplemented();
            }

            public FieldInfo[] GetFields(BindingFlags bindingAttr)
            {
                return new FieldInfo[] { };
            }

            public MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
            {
                throw NotImplemented();
            }

            public MemberInfo[] GetMembers(BindingFlags bindingAttr)
            {
                return new MemberInfo[] { };
            }

            public MethodInfo GetMethod(string name, BindingFlags bindingAttr)
            {
                throw NotImplemented();
            }

            public MethodInfo GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
            {
                throw NotImplemented();
            }

            // Return array of methods owned by this object
            public MethodInfo[] GetMethods(BindingFlags bindingAttr)
            {
                // Each registered name is wrapped, so the method is reported under its key while
                // its signature comes from the real method.
                return _methods.Keys.Select(name => new DynamicMethodInfo(name, _methods[name].Method)).ToArray();
            }

            public PropertyInfo[] GetProperties(BindingFlags bindingAttr)
            {
                return new PropertyInfo[] { };
            }

            public PropertyInfo GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
            {
                throw NotImplemented();
            }

            public PropertyInfo GetProperty(string name, BindingFlags bindingAttr)
            {
                throw NotImplemented();
            }

            // This function is called when JavaScript invokes one of the dynamically added external host
            // functions
            public object InvokeMember(
                string name,
                BindingFlags invokeAttr,
                Binder binder,
                object target,
                object[] args,
                ParameterModifier[] modifiers,
                System.Globalization.CultureInfo culture,
                string[] namedParameters)
            {
                // Only method calls on this object are served. An unregistered name throws
                // MissingMethodException, and any other kind of access throws ArgumentException.
                if (target == this && invokeAttr.HasFlag(BindingFlags.InvokeMethod))
                {
                    MethodInvoker method = null;
                    if (!_methods.TryGetValue(name, out method))
                    {
                        throw new MissingMethodException();
                    }

                    // A wrong argument count or type throws inside MethodInfo.Invoke, and
                    // exceptions from the method itself arrive wrapped in
                    // TargetInvocationException.
                    return method.Invoke(args);
                }
                else
                {
                    throw new ArgumentException();
                }
            }

            public Type UnderlyingSystemType
            {
                get { throw NotImplemented(); }
            }

            /// <summary>
            /// Each member it overrides forwards to the wrapped method, except Name, which returns
            /// the registered name.
            /// </summary>
            private class DynamicMethodInfo : MethodInfo
            {
                string _name;
                MethodInfo _mi;

                public DynamicMethodInfo(string name, MethodInfo mi)
                {
                    _name = name;
                    _mi = mi;
                }

                public override MethodInfo GetBaseDefinition()
                {
                    return _mi.GetBaseDefinition();
                }

                public override System.Reflection.ICustomAttributeProvider ReturnTypeCustomAttributes
                {
                    get { return _mi.ReturnTypeCustomAttributes; }
                }

                public override MethodAttributes Attributes
                {
                    get { return _mi.Attributes; }
                }

                public override MethodImplAttributes GetMethodImplementationFlags()
                {
                    return _mi.GetMethodImplementationFlags();
                }

                public override ParameterInfo[] GetParameters()
                {
                    return _mi.GetParameters();
                }

                public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, System.Globalization.CultureInfo culture)
                {
                    return _mi.Invoke(obj, invokeAttr, binder, parameters, culture);
                }

                public override RuntimeMethodHandle MethodHandle
                {
                    get { return _mi.MethodHandle; }
                }

                public override Type DeclaringType
                {
                    get { return _mi.DeclaringType; }
                }

                public override object[] GetCustomAttributes(Type attributeType, bool inherit)
                {
                    return _mi.GetCustomAttributes(attributeType, inherit);
                }

                public override object[] GetCustomAttributes(bool inherit)
                {
                    return _mi.GetCustomAttributes(inherit);
                }

                public override bool IsDefined(Type attributeType, bool inherit)
                {
                    return _mi.IsDefined(attributeType, inherit);
                }

                public override string Name
                {
                    get { return _name; }
                }

                public override Type ReflectedType
                {
                    get { return _mi.ReflectedType; }
                }
            }
        }

        /// <summary>
        /// Binds a method to the object it runs on. Both must be non-null, and Invoke calls the
        /// method on that object with the arguments exactly as given.
        /// </summary>
        internal class MethodInvoker
        {
            private readonly object _target;
            private readonly MethodInfo _method;

            public MethodInfo Method
            {
                get { return _method; }
            }

            public MethodInvoker(object target, MethodInfo method)
            {
                if (target == null) throw new ArgumentNullException("target");
                if (method == null) throw new ArgumentNullException("method");

                _target = target;
                _method = method;
            }

            public object Invoke(object[] args)
            {
                return _method.Invoke(_target, args);
            }
        }

        /// <summary>
        /// Overwrites any value already stored under the key.
        /// </summary>
        protected void StoreData<T>(string key, T value)
        {
            _customData[key] = value;
        }

        /// <summary>
        /// Subclasses supply the steps in order. Execute copies the array into the queue, so a null
        /// return throws there.
        /// </summary>
        protected abstract BrowserInteraction[] GetBrowserInteractions();
        protected virtual CookieCollection GetInitialCookies()
        {
            return new CookieCollection();
        }
        /// <summary>
        /// The default null makes a login-required result fail the run instead of retrying the
        /// step.
        /// </summary>
        protected virtual BrowserInteraction GetLoginInteraction()
        {
            return null;
        }

        /// <summary>
        /// By default any page ends the scenario unless its lowercased path contains "blank" or
        /// "/booking.net/login.mvc/error". For example, /home/index completes, but
        /// /Booking.NET/Login.mvc/Error does not.
        /// </summary>
        protected virtual bool IsScenarioCompleted(ScenarioContext context)
        {
            var path = context.CurrentUrl.AbsolutePath.ToLower();
            return !path.Contains("blank") && !path.Contains("/booking.net/login.mvc/error");
        }
        protected virtual void OnInteractionCompleted(BrowserInteraction interaction)
        {
            if (this.InteractionCompleted != null)
            {
                this.InteractionCompleted(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Decides WasSuccessful once a page passes IsScenarioCompleted; the default reports
        /// success.
        /// </summary>
        protected virtual CompletionStatus OnScenarioCompleted()
        {
            return CompletionStatus.Success;
        }
        
        /// <summary>
        /// Steps are bound to this scenario's Browser, so Browser must be set before
        /// GetBrowserInteractions builds them.
        /// </summary>
        protected BrowserInteraction CreateBrowserInteraction(string url)
        {
            return new BrowserInteraction(url, this.Browser);
        }

        protected BrowserInteraction CreateBrowserInteraction(string url, HttpPostData postData)
        {
            return new BrowserInteraction(url, postData, this.Browser);
        }

        
        private void AttachEventListeners()
        {
            _browser.DocumentCompleted += browser_DocumentCompleted;
            // The host object always carries errorHandler, so page script can report errors
            // through it.
            ExposeObjectForScripting(new JavaScriptErrorHandler(this));
            _browser.ObjectForScripting = _webBrowserExternal;
        }
        /// <summary>
        /// The head step runs but stays queued until it succeeds, so a failed step can run again
        /// after a login step is inserted in front of it.
        /// </summary>
        private void ExecuteNextInteraction()
        {
            if (_interactions.Count > 0)
            {
                _currentInteraction = _interactions.First();
                _currentInteraction.InteractionCompleted += this.currentInteraction_InteractionCompleted;

                _currentInteraction.Excecute();
            }
            else
            {
                // Queue empty: control goes back to browsing.
                this.Browser.IsBrowsing = true;
            }
        }

        private void currentInteraction_InteractionCompleted(object sender, BrowserInteractionCompletedEventArgs e)
        {
            // Detached first, so this handler runs once for each time the step is executed.
            _currentInteraction.InteractionCompleted -= this.currentInteraction_InteractionCompleted;

            if (e.WasSuccessful)
            {
                // The finished head is removed before the next step starts.
                _interactions.RemoveAt(0);

                this.OnInteractionCompleted(_currentInteraction);

                ExecuteNextInteraction();

                return;
            }
            
            // A login is run before the step is tried again; without a login interaction the step
            // fails, as retrying it would only ask for the login again.
            BrowserInteraction loginInteraction = e.LoginRequired ? this.GetLoginInteraction() : null;
            if (loginInteraction != null)
            {
                _interactions.Insert(0, loginInteraction);

                ExecuteNextInteraction();
            }
            else
            {
                // No recovery: a fixed error text is shown and browsing returns. The failed step
                // stays at the head of the queue.
                this.Browser.DocumentText = "Browser interaction failed!";
                this.Browser.IsBrowsing = true;
            }
        }

        /// <summary>
        /// Runs on every document load, including those during scripted steps, so a step may end
        /// the scenario early if its page passes IsScenarioCompleted. Any other page shows browsing
        /// again only once no scripted step is left.
        /// </summary>
        private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Nothing stops this check from passing again on later loads, so ScenarioCompleted can
            // be raised more than once.
            if (this.IsScenarioCompleted(new ScenarioContext(_browser.CurrentDocument.Url)))
            {
                var status = this.OnScenarioCompleted();

                this.IsCompleted = true;
                this.WasSuccessful = (status == CompletionStatus.Success);

                if (this.ScenarioCompleted != null)
                {
                    ScenarioCompleted(this, EventArgs.Empty);
                }
            }
            else if (_interactions.Count == 0)
            {
                this.Browser.IsBrowsing = true;
            }
        }

        private class JavaScriptErrorHandler
        {
            private readonly BrowserScenario _scenario;

            public JavaScriptErrorHandler(BrowserScenario scenario)
            {
                _scenario = scenario;
            }

            public void errorHandler(string message, string source, int lineno, int colno, object error)
            {
                string errorExpression;

                try
                {
                    // A null error, or one with no stack property, throws here and falls back to
                    // the formatted text.
                    errorExpression = error.GetProperty<string>("stack");
                }
                catch
                {
                    errorExpression = string.Format("{0} at {1} (line {2}, column {3})",
                                                    message, source, lineno, colno);
                }

                // The scenario's runtime type name is added to the message, so the log shows which
                // subclass hit the error.
                Log.Error(UncategorizedLogEvents.Uncategorized_588,
                    "JavaScript error occurred in BrowserScenario '" + _scenario.GetType().Name + "': " + errorExpression);
            }
        }
    }
}
