/*
 * Gives one component a design-mode home and acts as its own menu-command and change-notification
 * service: GetService returns this same instance for those two service types and null for any
 * other. Verbs added through the label overload carry the sited component in their property bag,
 * so a click handler can recover its target with GetComponentFromVerb. The static NotifyChanging
 * and NotifyChanged helpers find the change service through a component's site and raise
 * ComponentChanging before an edit and ComponentChanged after it. Listeners such as the property
 * editor dialog subscribe to those events. Each site owns one verb collection and stores its name
 * exactly as set.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  sealed class AdfdiComponentSite : ISite, IMenuCommandService, IComponentChangeService
  {
    /// <summary>
    /// Key under which the label overload of AddVerb stores the component in each verb's Properties
    /// dictionary; GetComponentFromVerb reads it back with the same key.
    /// </summary>
    const string ComponentVerbProperty = "_adfdi_Component";

    /// <summary>
    /// Tags the new verb with this site's component before adding it, so one handler shared by many
    /// sites can still tell which component was clicked.
    /// </summary>
    internal void AddVerb(string label, EventHandler handler)
    {
      var verb = new DesignerVerb(label, handler);
      verb.Properties.Add(ComponentVerbProperty, this.Component);
      AddVerb(verb);
    }

    internal AdfdiComponentSite(IComponent component, IContainer container)
    {
      m_component = component;
      m_container = container;
    }

    #region ISite Members

    public IComponent Component
    {
      get { return m_component; }
    }

    public IContainer Container
    {
      get { return m_container; }
    }

    public bool DesignMode
    {
      // Always true, so anything that checks DesignMode through this site treats the component as
      // being edited at design time.
      get { return true; }
    }

    public string Name
    {
      get
      {
       return m_componentName;
      }
      set
      {
        m_componentName = value;
      }
    }

    /// <summary>
    /// Both supported service types resolve to this object, so verbs and change events are per
    /// site; callers asking for any other service get null and must allow for it.
    /// </summary>
    public object GetService(Type serviceType)
    {
      if (typeof(IMenuCommandService).Equals(serviceType))
      {
        return this;
      }
      else if (typeof(IComponentChangeService).Equals(serviceType))
      {
        return this;
      }

      return null;
    }

    #endregion

    #region IMenuCommandService Members

    public void AddCommand(MenuCommand command)
    {
      throw new NotImplementedException();
    }

    public void AddVerb(DesignerVerb verb)
    {
      m_verbs.Add(verb);
    }

    public MenuCommand FindCommand(CommandID commandID)
    {
      throw new NotImplementedException();
    }

    public bool GlobalInvoke(CommandID commandID)
    {
      throw new NotImplementedException();
    }

    public void RemoveCommand(MenuCommand command)
    {
      throw new NotImplementedException();
    }

    public void RemoveVerb(DesignerVerb verb)
    {
      m_verbs.Remove(verb);
    }

    public void ShowContextMenu(CommandID menuID, int x, int y)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Returns the live collection rather than a copy, so callers see verbs that are added or
    /// removed later.
    /// </summary>
    public DesignerVerbCollection Verbs
    {
      get { return m_verbs;}
    }

    #endregion

    #region IComponentChangeService Members

    public event ComponentEventHandler ComponentAdded;

    internal void OnComponentAdded()
    {
      // Copying the delegate to a local before the null check means a handler removed between the
      // check and the call cannot cause a null invocation.
      ComponentEventHandler h = ComponentAdded;
      if (h != null)
      {
        h(this, new ComponentEventArgs(Component));
      }
    }

    public event ComponentEventHandler ComponentAdding;

    internal void OnComponentAdding()
    {
      ComponentEventHandler h = ComponentAdding;
      if (h != null)
      {
        h(this, new ComponentEventArgs(Component));
      }
    }

    public event ComponentEventHandler ComponentRemoved;

    internal void OnComponentRemoved()
    {
      ComponentEventHandler h = ComponentRemoved;
      if (h != null)
      {
        h(this, new ComponentEventArgs(Component));
      }
    }

    public event ComponentEventHandler ComponentRemoving;

    internal void OnComponentRemoving()
    {
      ComponentEventHandler h = ComponentRemoving;
      if (h != null)
      {
        h(this, new ComponentEventArgs(Component));
      }
    }

    public event ComponentRenameEventHandler ComponentRename;

    internal void OnComponentRename(string oldName, string newName)
    {
      ComponentRenameEventHandler h = ComponentRename;
      if (h != null)
      {
        h(this, new ComponentRenameEventArgs(Component, oldName, newName));
      }
    }

    public event ComponentChangedEventHandler ComponentChanged;

    /// <summary>
    /// Unlike the internal raisers, which always report this site's component, this forwards
    /// whatever object it is given.
    /// </summary>
    public void OnComponentChanged(object component, MemberDescriptor member, object oldValue, object newValue)
    {
      ComponentChangedEventHandler h = ComponentChanged;
      if (h != null)
      {
        h(this, new ComponentChangedEventArgs(component, member, oldValue, newValue));
      }
    }

    public event ComponentChangingEventHandler ComponentChanging;

    public void OnComponentChanging(object component, MemberDescriptor member)
    {
       ComponentChangingEventHandler h = ComponentChanging;
      if (h != null)
      {
        h(this, new ComponentChangingEventArgs(component, member));
      }
    }

    #endregion

    /// <summary>
    /// Reports that something on comp changed, with no member and no old or new values; comp must
    /// have a site that supplies a change service.
    /// </summary>
    internal static void NotifyChanged(IComponent  comp)
    {
      IComponentChangeService comSvc = (IComponentChangeService)
        comp.Site.GetService(typeof(IComponentChangeService));
      comSvc.OnComponentChanged(comp, null, null, null);
    }

    /// <summary>
    /// Returns false when a ComponentChanging handler cancels by throwing
    /// CheckoutException.Canceled, and true when every handler lets the edit proceed. Callers run
    /// this before changing a component and NotifyChanged after the change.
    /// </summary>
    internal static bool NotifyChanging(IComponent  comp)
    {
      IComponentChangeService comSvc = (IComponentChangeService)
        comp.Site.GetService(typeof(IComponentChangeService));
      try
      {
        comSvc.OnComponentChanging(comp, null);
      }
      catch (CheckoutException ce)
      {
        // Only the shared Canceled instance counts as a cancel; any other CheckoutException is
        // rethrown to the caller.
        if (ce.Equals(CheckoutException.Canceled))
        {
          return false;
        }
        throw ce;
      }
      return true;
    }

    /// <summary>
    /// Reverses the label overload of AddVerb; the result is null when the verb's Properties has no
    /// component entry.
    /// </summary>
    internal static IComponent GetComponentFromVerb(object sender)
    {
      var verb = sender as DesignerVerb;
      return verb.Properties[ComponentVerbProperty] as IComponent;
    }

    #region Private Fields
    
    private IComponent m_component;
    private IContainer m_container;
    private string m_componentName;
    /// <summary>
    /// Created together with the site, so Verbs is never null, even before any verb is added.
    /// </summary>
    private DesignerVerbCollection m_verbs = new DesignerVerbCollection();
    #endregion
  }
}
