/*
 * Minimal ITypeDescriptorContext for headless property editor runs, carrying only a
 * PropertyDescriptor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    [ExcludeFromCodeCoverage]
    internal class TestEditorContext : ITypeDescriptorContext
    {
        private PropertyDescriptor m_PropertyDescriptor;

        internal TestEditorContext(PropertyDescriptor pd)
        {
            m_PropertyDescriptor = pd;
        }

        /// <summary>
        /// Every member except PropertyDescriptor throws NotImplementedException. An editor given
        /// this context must not touch the container, instance, services or change notifications.
        /// </summary>
        public IContainer Container
        {
            get { throw new NotImplementedException(); }
        }

        public object Instance
        {
            get { throw new NotImplementedException(); }
        }

        public void OnComponentChanged()
        {
            throw new NotImplementedException();
        }

        public bool OnComponentChanging()
        {
            throw new NotImplementedException();
        }

        public PropertyDescriptor PropertyDescriptor
        {
            // Returns the descriptor given to the constructor.
            get { return m_PropertyDescriptor; }
        }

        public object GetService(Type serviceType)
        {
            throw new NotImplementedException();
        }
    }
}
