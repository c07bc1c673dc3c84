using System;
using System.Reflection;

namespace ZalroFen.MxExtension
{
  /// <summary>
  /// Late-bound access to an object by member name. The members are looked up on the object's own
  /// type, or on a type loaded from an assembly file when the caller has no reference to it.
  /// </summary>
  public class ObjectWrapper
  {
    private object _object;
    private Type _type;

    public ObjectWrapper(object o)
    {
      _object = o;
      _type = (o == null) ? null : o.GetType();
    }

    /// <summary>
    /// typeName is the full name of a class or interface in assemblyFile that the object
    /// implements.
    /// </summary>
    public ObjectWrapper(object o, string assemblyFile, string typeName)
    {
      _object = o;
      _type = Assembly.LoadFrom(assemblyFile).GetType(typeName, true);
    }

    public bool Null
    {
      get { return _object == null; }
    }

    public static bool IsNull(ObjectWrapper w)
    {
      return w == null || w.Null;
    }

    public object GetProperty(string name)
    {
      return _type.InvokeMember(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty, null, _object, null);
    }

    public object ExecuteMethod(string name, params object[] args)
    {
      return _type.InvokeMember(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, _object, args);
    }

    /// <summary>
    /// types picks the overload with that parameter list.
    /// </summary>
    public object ExecuteMethod(string name, Type[] types, params object[] args)
    {
      return _type.GetMethod(name, types).Invoke(_object, args);
    }

    /// <summary>
    /// name is the interface's full name, for example "System.IDisposable".
    /// </summary>
    public bool HasInterface(string name)
    {
      return _object != null && _object.GetType().GetInterface(name) != null;
    }

    /// <summary>
    /// Subscribes the instance method methodName of target, public or not, to the event and
    /// returns the delegate, which RemoveEventHandler takes to unsubscribe it.
    /// </summary>
    public object AddEventHandler(string eventName, object target, string methodName)
    {
      EventInfo info = _type.GetEvent(eventName);
      MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
      Delegate handler = Delegate.CreateDelegate(info.EventHandlerType, target, method);
      info.AddEventHandler(_object, handler);
      return handler;
    }

    public void RemoveEventHandler(string eventName, object handler)
    {
      _type.GetEvent(eventName).RemoveEventHandler(_object, (Delegate)handler);
    }
  }
}
