/*
 * Gives a single component a design-time site that also acts as its own service provider.
 * GetService returns this same object for menu-command and component-change requests, and null for
 * anything else. Verbs added through the internal AddVerb carry the owning component in their
 * Properties, so a shared click handler can recover it with GetComponentFromVerb. The internal On*
 * methods raise the add, remove and rename events. The static NotifyChanging and NotifyChanged
 * helpers reach the change events through the component's Site, so they rely on that site
 * answering for IComponentChangeService.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace oracle.adf.client.windows.excel.designtime.propertysheet

{
    internal sealed class AdfdiComponentSite : ISite,IServiceProvider,IMenuCommandService,IComponentChangeService
    {
        private IComponent         m_component;
        private IContainer         m_container;
        private String             m_componentName;    
        /// <summary>
        /// Starts empty and is handed out as is by Verbs, so changes made through AddVerb and
        /// RemoveVerb show up at once to whoever holds the collection.
        /// </summary>
        private DesignerVerbCollection  m_verbs      = new DesignerVerbCollection();

        /// <summary>
        /// AddVerb writes the component under this key and GetComponentFromVerb reads it back, so
        /// both must use the same key.
        /// </summary>
        private const String ComponentVerbProperty = "_adfdi_Component";

        internal AdfdiComponentSite(IComponent component, IContainer container)
        {
            m_component = component;
            m_container = container;
        }

        internal void AddVerb(String label, EventHandler handler)
        {
            DesignerVerb verb = new DesignerVerb(label, handler);
            // Stores m_component, the component this site was built for, so every verb added here
            // points back to it.
            verb.Properties.Add(ComponentVerbProperty,Component);

            AddVerb(verb);
        }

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
            // Always true, so anything that asks this site treats its component as being designed.
            get { return true; }
        }

        public String Name
        {
            get { return m_componentName; }
            set { m_componentName = value; }
        }

        public Object GetService(Type serviceType)
        {
            // Type.Equals matches only the exact interface, so a request such as
            // typeof(IDesignerHost), or for this class's own type, falls through to null.
            if (typeof(IMenuCommandService).Equals(serviceType))
            {
                return this;
            }

            if (typeof(IComponentChangeService).Equals(serviceType))
            {
                return this;
            }
            return null;
        }


        //
        // MenuCommand service stuff
        //

        public void AddCommand(MenuCommand command)
        {
            // Of IMenuCommandService, only AddVerb, RemoveVerb and Verbs do anything; every
            // command member throws NotSupportedException.
            throw new NotSupportedException();
        }

        public void AddVerb(DesignerVerb verb)
        {
            m_verbs.Add(verb);
        }

        public MenuCommand FindCommand(CommandID commandID)
        {
            throw new NotSupportedException();
        }

        public bool GlobalInvoke(CommandID commandID)
        {
            throw new NotSupportedException();
        }

        public void RemoveCommand(MenuCommand command)
        {
            throw new NotSupportedException();
        }

        public void RemoveVerb(DesignerVerb verb)
        {
            m_verbs.Remove(verb);
        }

        public void ShowContextMenu(CommandID menuID, int x, int y)
        {
            throw new NotSupportedException();
        }
        
        public DesignerVerbCollection Verbs
        {
            get { return m_verbs; }
        }

        //
        // IComponentChange Service stuff
        //
        public event ComponentEventHandler ComponentAdded;

        internal void OnComponentAdded()
        {
            // Copying the delegate to a local means a handler that unsubscribes after the null
            // check cannot make the call fail.
            ComponentEventHandler handler = ComponentAdded;
            if (handler != null)
            {
                handler(this,new ComponentEventArgs(Component));
            }
        }

        public event ComponentEventHandler    ComponentAdding;

        internal void OnComponentAdding()
        {
            ComponentEventHandler handler = ComponentAdding;
            if (handler != null)
            {
                handler(this,new ComponentEventArgs(Component));
            }
        }

        public event ComponentEventHandler    ComponentRemoved;

        internal void OnComponentRemoved()
        {
            ComponentEventHandler handler = ComponentRemoved;
            if (handler != null)
            {
                handler(this,new ComponentEventArgs(Component));
            }
        }

        public event ComponentEventHandler    ComponentRemoving;

        internal void OnComponentRemoving()
        {
            ComponentEventHandler handler = ComponentRemoving;
            if (handler != null)
            {
                handler(this,new ComponentEventArgs(Component));
            }
        }

        public event ComponentRenameEventHandler ComponentRename;

        /// <summary>
        /// The names are passed through unchecked, so the event is raised even when they are equal.
        /// </summary>
        internal void OnComponentRename(String oldName, String newName)
        {
            ComponentRenameEventHandler handler = ComponentRename;
            if (handler != null)
            {
                handler(this,new ComponentRenameEventArgs(Component, oldName, newName));
            }
        }

        public event ComponentChangedEventHandler  ComponentChanged;

        /// <summary>
        /// The sender is the site, and the component argument is passed on as given, so it need not
        /// be this site's Component.
        /// </summary>
        public void OnComponentChanged(Object component, MemberDescriptor member, Object oldValue, Object newValue)
        {
            ComponentChangedEventHandler handler = ComponentChanged;
            if (handler != null)
            {
                handler(this,new ComponentChangedEventArgs(component,member,oldValue,newValue));
            }
        }

        public event ComponentChangingEventHandler ComponentChanging;

        public void OnComponentChanging(Object component, MemberDescriptor member)
        {
            ComponentChangingEventHandler handler = ComponentChanging;
            if (handler != null)
            {
                handler(this,new ComponentChangingEventArgs(component,member));
            }
        }

        internal static void NotifyChanged(IComponent comp)
        {
            // Goes through comp.Site rather than a fixed instance, so this works for any component
            // whose site supplies the service. A null Site or a missing service throws
            // NullReferenceException.
            IComponentChangeService component = (IComponentChangeService)comp.Site.GetService(typeof(IComponentChangeService));
            // Member and values are all null, so listeners learn only that comp changed, not what
            // changed.
            component.OnComponentChanged(comp,null,null,null);
        }

        internal static bool NotifyChanging(IComponent comp)
        {
            IComponentChangeService component = (IComponentChangeService)comp.Site.GetService(typeof(IComponentChangeService));
            try
            {
                component.OnComponentChanging(comp,null);
            }
            catch (CheckoutException ex)
            {
                // Exception does not override Equals, so this matches only the shared Canceled
                // instance. Any other checkout exception is rethrown with its stack intact.
                if (ex.Equals(CheckoutException.Canceled))
                {
                    return false;
                }
                throw;
            }
            // True also when no handler is subscribed, since nothing objected.
            return true;
        }

        internal static IComponent GetComponentFromVerb(Object sender)
        {
            DesignerVerb verb = sender as DesignerVerb;

            // Properties returns null for a missing key, so a verb not made by AddVerb(String,
            // EventHandler) yields null. A sender that is not a DesignerVerb leaves verb null and
            // throws here.
            Object value = verb.Properties[ComponentVerbProperty];

            return value as IComponent;
        }
    }
}
