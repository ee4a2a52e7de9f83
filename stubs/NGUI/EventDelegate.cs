// Replacement for the NGUI UI kit (draws nothing): a callback stored as target + method name, invoked by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
    /// <summary>An argument: obj itself, or obj's field/property named by field.</summary>
    public class Parameter
    {
        public UnityEngine.Object obj;
        public string field;

        public object value
        {
            get
            {
                if (obj == null) return null;
                if (string.IsNullOrEmpty(this.field)) return obj;
                const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                for (Type t = obj.GetType(); t != null; t = t.BaseType)
                {
                    FieldInfo fi = t.GetField(this.field, f | BindingFlags.DeclaredOnly);
                    if (fi != null) return fi.GetValue(obj);
                    PropertyInfo pi = t.GetProperty(this.field, f | BindingFlags.DeclaredOnly);
                    if (pi != null) return pi.GetValue(obj, null);
                }
                return null;
            }
        }
    }

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    Parameter[] mParameters;

    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

    /// <summary>One slot per argument of the target method.</summary>
    public Parameter[] parameters
    {
        get
        {
            if (mParameters == null)
            {
                MethodInfo m = FindMethod();
                int n = m != null ? m.GetParameters().Length : 0;
                mParameters = new Parameter[n];
                for (int i = 0; i < n; i++) mParameters[i] = new Parameter();
            }
            return mParameters;
        }
    }

    MethodInfo FindMethod()
    {
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
        const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
            foreach (MethodInfo m in t.GetMethods(f))
                if (m.Name == mMethodName) return m;
        return null;
    }

    /// <summary>
    /// Calls the method. An argument with no object set gets the widget that fired the event
    /// (or its GameObject, or the nearest component of the argument's type above it), as the
    /// inspector wiring of each view would have given it.
    /// </summary>
    internal bool Execute(Component sender)
    {
        MethodInfo m = FindMethod();
        if (m == null) return false;
        ParameterInfo[] ps = m.GetParameters();
        Parameter[] slots = parameters;
        object[] args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            Parameter p = i < slots.Length ? slots[i] : null;
            args[i] = p != null && p.obj != null ? p.value : FromSender(ps[i].ParameterType, sender);
        }
        m.Invoke(mTarget, args);
        return true;
    }

    static object FromSender(Type t, Component sender)
    {
        if (sender != null)
        {
            if (t.IsInstanceOfType(sender)) return sender;
            if (t == typeof(GameObject)) return sender.gameObject;
            // A value parameter reads the sender's own value (a toggle's state), else a string its name.
            PropertyInfo valueProperty = sender.GetType().GetProperty("value");
            if (valueProperty != null && valueProperty.PropertyType == t) return valueProperty.GetValue(sender);
            if (t == typeof(string)) return sender.name;
            if (typeof(Component).IsAssignableFrom(t))
                for (Transform x = sender.transform; x != null; x = x.parent)
                {
                    Component c = x.GetComponent(t);
                    if (c != null) return c;
                }
        }
        return t.IsValueType ? Activator.CreateInstance(t) : null;
    }

    internal static void Execute(List<EventDelegate> list, Component sender)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++)
        {
            EventDelegate del = list[i];
            if (del != null) del.Execute(sender);
        }
    }

    public static EventDelegate Set(List<EventDelegate> list, EventDelegate del)
    {
        list.Clear();
        if (del != null) list.Add(del);
        return del;
    }
}
