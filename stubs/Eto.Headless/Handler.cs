// Stand-in for an Eto platform (headless, no window is drawn): one DispatchProxy serves every
// Eto handler interface. Each proxy forwards to a State that keeps property values in a
// dictionary and raises On<Property>Changed on the widget's callback when a stored value
// changes; Behaviour.cs adds the few real behaviours that the program needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Headless
{
    /// <summary>The proxy object Eto sees as a handler; all calls go to its State.</summary>
    public class Handler : DispatchProxy
    {
        internal State State;

        protected override object Invoke(MethodInfo method, object[] args) => State.Call(method, args);

        static readonly Dictionary<Type, MethodInfo> creators = new Dictionary<Type, MethodInfo>();

        /// <summary>Makes a proxy for <paramref name="iface"/>; a given state is shared (RichTextArea.Buffer).</summary>
        internal static object Create(Type iface, State state = null)
        {
            MethodInfo create;
            lock (creators)
                if (!creators.TryGetValue(iface, out create))
                    creators[iface] = create = typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create))
                        .MakeGenericMethod(iface, typeof(Handler));
            var proxy = (Handler)create.Invoke(null, null);
            proxy.State = state ?? new State(iface);
            return proxy;
        }

        /// <summary>The state behind a widget's handler, or null for a widget of another platform.</summary>
        internal static State Of(object widget) => ((widget as IHandlerSource)?.Handler as Handler)?.State;
    }

    /// <summary>Everything one handler knows: its interface, widget and stored values.</summary>
    class State
    {
        internal readonly Type Iface;
        internal Widget Widget;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // values set through SetX(key, value) / read through GetX(key), e.g. SetColumnScale(2, true)
        readonly Dictionary<(string, object), object> keyed = new Dictionary<(string, object), object>();

        internal State(Type iface) { Iface = iface; }

        internal bool Is<T>() => typeof(T).IsAssignableFrom(Iface);

        internal object Call(MethodInfo m, object[] a)
        {
            if (m.Name == "set_Widget") { Widget = (Widget)a[0]; Behaviour.Attached(this); return null; }
            if (m.Name == "get_Widget") return Widget;
            if (Behaviour.Try(this, m, a, out var result)) return result;
            var name = m.Name;
            if (name.StartsWith("get_") && a.Length == 0) return Get(name.Substring(4), m.ReturnType);
            if (name.StartsWith("set_") && a.Length == 1) { Set(name.Substring(4), a[0], m.GetParameters()[0].ParameterType); return null; }
            if (name == "Create")
            {
                var ps = m.GetParameters();
                for (int i = 0; i < a.Length; i++) Values[ps[i].Name] = a[i];
            }
            else if (name.StartsWith("Set") && a.Length == 2) keyed[(name.Substring(3), a[0])] = a[1];
            else if (name.StartsWith("Get") && a.Length == 1 && keyed.TryGetValue((name.Substring(3), a[0]), out var v)) return v;
            return Default(name, m.ReturnType);
        }

        internal T Get<T>(string name) => (T)Get(name, typeof(T));

        internal object Get(string name, Type type)
        {
            if (Values.TryGetValue(name, out var v)) return v;
            v = Default(name, type);
            if (v != null && !type.IsValueType && !(v is string) && !(v is Task)) Values[name] = v; // keep mutable defaults
            return v;
        }

        /// <summary>Stores a value; when it changed, raises On{name}Changed on the widget's callback.</summary>
        internal void Set(string name, object value, Type type = null)
        {
            var old = Get(name, type ?? value?.GetType() ?? typeof(object));
            if (Equals(old, value)) return;
            Values[name] = value;
            if (!Behaviour.AfterSet(this, name, old, value))
                Raise("On" + name + "Changed", EventArgs.Empty);
        }

        static readonly HashSet<string> trueByDefault = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "Enabled", "Visible", "ShowHeader", "Resizable", "Maximizable", "Minimizable", "Closeable", "Closable",
            "ShowInTaskbar", "ShowBorder", "Sortable", "AllowEmptySelection", "RecurseToChildren", "QuitIsSupported",
            "IsActive", "IsPrimary", "CanFocus", "ShowActivated", "AcceptsReturn", "TabStop", "Editable", "AutoComplete" };

        static object Default(string name, Type type)
        {
            if (type == typeof(void)) return null;
            if (type == typeof(bool)) return trueByDefault.Contains(name);
            if (type == typeof(bool?) && name == "Checked") return false; // a new check box is unchecked
            if (type == typeof(string)) return name == "ID" ? null : "";
            if (type == typeof(int)) return name == "SelectedIndex" ? -1 : 0;
            if (type == typeof(double))
                return name == "MaxValue" ? double.MaxValue : name == "MinValue" ? double.MinValue
                    : name == "Increment" || name == "Opacity" ? 1.0 : 0.0;
            if (type == typeof(float)) return name.EndsWith("Scale") || name == "LogicalPixelSize" ? 1f : 0f;
            if (type == typeof(Task)) return Task.FromResult(true);
            if (type == typeof(Font)) return SystemFonts.Default();
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition().Name.StartsWith("I") && typeof(IEnumerable).IsAssignableFrom(type))
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments()[0]));
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        static readonly Dictionary<(Type, string, Type), MethodInfo> callbacks = new Dictionary<(Type, string, Type), MethodInfo>();

        /// <summary>Calls the widget's callback method <paramref name="method"/>(widget, e), if it has one.</summary>
        internal void Raise(string method, EventArgs e)
        {
            var callback = (Widget as ICallbackSource)?.Callback;
            if (callback == null) return;
            MethodInfo target;
            lock (callbacks)
                if (!callbacks.TryGetValue((callback.GetType(), method, e.GetType()), out target))
                    callbacks[(callback.GetType(), method, e.GetType())] = target = callback.GetType().GetMethods().FirstOrDefault(x =>
                    {
                        var ps = x.GetParameters();
                        return x.Name == method && ps.Length == 2 && ps[0].ParameterType.IsInstanceOfType(Widget)
                            && ps[1].ParameterType.IsInstanceOfType(e);
                    });
            if (target == null) return;
            try { target.Invoke(callback, new object[] { Widget, e }); }
            catch (TargetInvocationException x) { ExceptionDispatchInfo.Capture(x.InnerException).Throw(); }
        }
    }
}
