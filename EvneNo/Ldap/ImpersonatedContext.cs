/*
 * Holds a disposable object created while an ApplicationImpersonationContext is open, and ends
 * that context when the holder is disposed.
 */
using System;
using EvneNo.Security;

namespace EvneNo.Ldap
{
  public class ImpersonatedContext<T> : Disposer<T> where T : class, IDisposable
  {
    private ImpersonationContext ctx = null;

    public ImpersonatedContext()
    {
    }

    public ImpersonatedContext(Func<T> creator)
    {
      this.Open(creator);
    }

    public void Open(Func<T> creator)
    {
      if (creator == null)
      {
        throw new ArgumentNullException("creator");
      }
      base.Dispose();

      ctx = new ApplicationImpersonationContext();

      this.Object = creator.Invoke();
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        // During finalization the context is left alone, and only the base class cleanup in
        // finally still runs.
        if (!disposing)
        {
          return;
        }

        if (ctx != null)
        {
          ctx.Dispose();
          ctx = null;
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
  }
}
