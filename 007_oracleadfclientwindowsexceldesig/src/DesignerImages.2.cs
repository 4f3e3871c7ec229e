/*
 * Builds, once per process, an image list of designer icons stored under file-style string keys,
 * and a hashtable that maps binding type names to images taken from that list. Both are reached
 * through static properties that go through a lazily created singleton guarded by double-checked
 * locking, so the first read of either property constructs the instance and loads everything. The
 * constructor must fill the image list before building the map, because every map entry is read
 * back from the list by key.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common.jdev.resources;
using oracle.adf.client.windows.common_internal.images;

namespace oracle.adf.client.windows.excel.designtime
{
    internal class DesignerImages : IDisposable
    {
        /// <summary>
        /// Object that we use for simple mutual exclusion, as we are an os non-managed resource.
        /// </summary>
        private static readonly object s_lock = new object();

        /// <summary>
        /// The single instance of this class, volatile. We never return null, we create it if it's not there.
        /// </summary>
        private static volatile DesignerImages s_instance;

        private DesignerImages()
        {
            LoadImages();
            LoadBindingsImagesMap();
        }

        #region Internal properties

        /// <summary>
        /// Each read goes through Instance, so the first access from any thread constructs the
        /// singleton; after Dispose this returns null, because the instance itself is kept and only
        /// its list field is cleared.
        /// </summary>
        internal static ImageList ImageList
        {
            get { return Instance.m_imageList; }
        }

        /// <summary>
        /// The Hashtable indexer returns null for a binding type name with no entry, so callers get
        /// null rather than an exception for unmapped types.
        /// </summary>
        internal static Hashtable BindingsImagesMap
        {
            get { return Instance.m_bindingsImagesMap; }
        }

        #endregion Internal properties

        #region Image list and bindings images map

        private const String ActionBindingKey = "action.png";

        private const String DataBindingKey = "databinding.png";

        private const String DefaultBindingKey = "defbindingicon.png";

        private const String ListBindingKey = "listbinding.png";

        internal const String MethodBindingKey = "method.png";

        private const String TableBindingKey = "tablebinding.png";

        private const String TreeBindingKey = "treebinding.png";

        private const String DataCollectionKey = "iterator.png";

        internal const String InputTextKey = "inputText.png";

        internal const String InputDateKey = "chooseDate.png";

        internal const String LabelKey = "outputLabel.png";

        internal const String ListOfValuesKey = "selectOneChoice.png";

        internal const String OutputTextKey = "text.png";

        internal const String ImageKey = "image.png";

        internal const String TableKey = "table.png";

        /// <summary>
        /// Unlike the other keys this one is not a file name, but it is used the same way, as an
        /// image-list key.
        /// </summary>
        internal const String RibbonCommandKey = "ComponentImageAdfRibbonCommand";

        private void LoadImages()
        {
            // The list's transparent colour is set before any image is added, and each image goes
            // in under one of the string keys above so it can be looked up by key rather than by
            // index.
            m_imageList = new ImageList {TransparentColor = Color.Transparent};

            var imageList = m_imageList.Images;
            imageList.Add(DesignerImages.DataBindingKey, JdevImages.databinding);
            imageList.Add(DesignerImages.InputTextKey, JdevImages.textInput);
            imageList.Add(DesignerImages.InputDateKey, Images.ChooseDate);
            imageList.Add(DesignerImages.ListOfValuesKey, JdevImages.comboBox);
            imageList.Add(DesignerImages.TableKey, JdevImages.table);
            imageList.Add(DesignerImages.LabelKey, JdevImages.label);
            imageList.Add(DesignerImages.ImageKey, JdevImages.image);
            imageList.Add(DesignerImages.DataCollectionKey, JdevImages.datacollection);
            imageList.Add(DesignerImages.ActionBindingKey, JdevImages.actionbinding);
            imageList.Add(DesignerImages.DefaultBindingKey, JdevImages.defbindingicon);
            imageList.Add(DesignerImages.ListBindingKey, JdevImages.listbinding);
            imageList.Add(DesignerImages.MethodBindingKey, JdevImages.method);
            imageList.Add(DesignerImages.TableBindingKey, JdevImages.tablebinding);
            imageList.Add(DesignerImages.OutputTextKey, JdevImages.text);
            imageList.Add(DesignerImages.TreeBindingKey, JdevImages.treebinding);
            imageList.Add(DesignerImages.RibbonCommandKey, Images.WorksheetActionSmall);
        }

        private void LoadBindingsImagesMap()
        {
            m_bindingsImagesMap = new Hashtable();
            var imageList = m_imageList.Images;
            // Two binding types share one image: list and navigationlist both map to the
            // list-binding icon, and attributevalues uses the default binding icon rather than an
            // icon of its own.
            m_bindingsImagesMap[ActionBindingMapKey] = imageList[ActionBindingKey];
            m_bindingsImagesMap[AttrValBindingMapKey] = imageList[DefaultBindingKey];
            var listImage = imageList[ListBindingKey];
            m_bindingsImagesMap[ListBindingMapKey] = listImage;
            m_bindingsImagesMap[NavListBindingMapKey] = listImage;
            m_bindingsImagesMap[MethodBindingMapKey] = imageList[MethodBindingKey];
            m_bindingsImagesMap[TableBindingMapKey] = imageList[TableBindingKey];
            m_bindingsImagesMap[TreeBindingMapKey] = imageList[TreeBindingKey];
            m_bindingsImagesMap[DataCollectionMapKey] = imageList[DataCollectionKey];
        }

        private const String ActionBindingMapKey = "action";

        private const String AttrValBindingMapKey = "attributevalues";

        private const String ListBindingMapKey = "list";

        private const String NavListBindingMapKey = "navigationlist";

        private const String MethodBindingMapKey = "methodaction";

        private const String TableBindingMapKey = "table";

        private const String TreeBindingMapKey = "tree";

        private const String DataCollectionMapKey = "iterator";

        private ImageList m_imageList;

        private Hashtable m_bindingsImagesMap;

        #endregion Image list and bindings images map

        /// <summary>
        /// Releases only the image list and clears its field; the hashtable keeps the images read
        /// from the list earlier, and the static singleton reference is not cleared.
        /// </summary>
        public void Dispose()
        {
            if (m_imageList != null)
            {
                m_imageList.Dispose();
                m_imageList = null;
            }
        }

        #region Singleton boilerplate

        private static DesignerImages Instance
        {
            get
            {
                // Note: while possibly suspicious, this is really the correct way to do this.
                if (s_instance == null)
                {
                    // Lock is heavy, so we only use it when we really need to decide whether to construct the instance.
                    lock (s_lock)
                    {
                        // The outer null test avoids taking the lock once the instance exists;
                        // this second test inside the lock stops two threads that both saw null
                        // from each constructing an instance, and volatile on s_instance keeps the
                        // published reference visible across threads.
                        if (s_instance == null)
                        {
                            s_instance = new DesignerImages();
                        }
                    }
                }

                return s_instance;
            }
        }

        #endregion Singleton boilerplate
    }
}
