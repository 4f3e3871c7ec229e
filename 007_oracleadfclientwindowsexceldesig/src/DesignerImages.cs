/*
 * Holds one shared image list of component and binding icons for the designer, built lazily on
 * first access. Icons are stored under file-name-style keys, several of them internal so other
 * designer code can look icons up by key. A second table maps binding type names to the same image
 * objects. Both are built once in the private constructor, images first, because the binding table
 * reads its entries out of the image list.
 */
using System.Collections;
using System.Windows.Forms;
using oracle.adf.client.windows.common_internal.images;
using oracle.adf.client.windows.common.jdev.resources;

namespace oracle.adf.client.windows.excel.designtime {
  class DesignerImages {
    internal const string ButtonKey      = "goButton.png";
    private const string DataCollectionKey = "iterator.png";
    internal const string InputTextKey   = "inputText.png";
    internal const string LabelKey       = "outputLabel.png";
    internal const string ListOfValuesKey = "selectOneChoice.png";
    internal const string OutputTextKey  = "text.png";
    internal const string TableKey       = "table.png";
    /// <summary>
    /// The only key not named after an image file, and its image comes from a different image set
    /// than the rest.
    /// </summary>
    internal const string RibbonCommandKey = "ComponentImageAdfRibbonCommand";

    private const string ActionBindingKey  = "action.png";
    private const string DataBindingKey    = "databinding.png";
    private const string DefaultBindingKey = "defbindingicon.png";
    private const string ListBindingKey    = "listbinding.png";
    internal const string MethodBindingKey = "method.png";
    private const string TableBindingKey   = "tablebinding.png";
    private const string TreeBindingKey    = "treebinding.png";

    /// <summary>
    /// Keys of the binding table, matched against binding type names; they differ from the image
    /// keys, which name the icon files.
    /// </summary>
    private const string ActionBindingMapKey         = "action";
    private const string AttrValBindingMapKey        = "attributevalues";
    private const string ListBindingMapKey           = "list";
    private const string NavListBindingMapKey        = "navigationlist";
    private const string MethodBindingMapKey         = "methodaction";
    private const string TableBindingMapKey          = "table";
    private const string TreeBindingMapKey           = "tree";
    private const string DataCollectionMapKey        = "iterator";

    /// <summary>
    /// Guards the first construction of the singleton.
    /// </summary>
    private static readonly object s_lock            = new object();

    private ImageList m_imageList;
    private Hashtable m_bindingsImagesMap;

    /// <summary>
    /// Volatile so a thread that skips the lock in Instance still sees a fully constructed object.
    /// </summary>
    private static volatile DesignerImages s_instance;

    private DesignerImages() {
      LoadImages();
      LoadBindingsImagesMap();
    }

    internal static ImageList ImageList {
      get { return Instance.m_imageList; }
    }

    internal static Hashtable BindingsImagesMap {
      get { return Instance.m_bindingsImagesMap; }
    }

    /// <summary>
    /// Double-checked locking: the unlocked test keeps later calls cheap, and the second test
    /// inside the lock stops two threads that both saw null from building two instances.
    /// </summary>
    private static DesignerImages Instance {
      get {
        if (s_instance == null) {
          lock (s_lock) {
            if (s_instance == null) {
              s_instance = new DesignerImages();
            }
          }
        }

        return s_instance;
      }
    }

    private void LoadImages() {
      m_imageList = new ImageList();
      m_imageList.TransparentColor = System.Drawing.Color.Transparent;

      ImageList.ImageCollection images = m_imageList.Images;

      images.Add(DataBindingKey,    JdevImages.databinding);
      images.Add(InputTextKey,      JdevImages.textInput);
      images.Add(ListOfValuesKey,   JdevImages.comboBox);
      images.Add(TableKey,          JdevImages.table);
      images.Add(ButtonKey,         JdevImages.button);
      images.Add(LabelKey,          JdevImages.label);
      images.Add(DataCollectionKey, JdevImages.datacollection);

      images.Add(ActionBindingKey,  JdevImages.actionbinding);
      images.Add(DefaultBindingKey, JdevImages.defbindingicon);
      images.Add(ListBindingKey,    JdevImages.listbinding);
      images.Add(MethodBindingKey,  JdevImages.method);
      images.Add(TableBindingKey,   JdevImages.tablebinding);
      images.Add(OutputTextKey,     JdevImages.text);
      images.Add(TreeBindingKey,    JdevImages.treebinding);

      images.Add(RibbonCommandKey, Images.WorksheetActionSmall);
    }

    /// <summary>
    /// A Hashtable returns null for a type name not listed here, so unmapped binding types get no
    /// icon. List and navigation list bindings share one image object, and attribute value bindings
    /// use the default binding icon.
    /// </summary>
    private void LoadBindingsImagesMap() {
      m_bindingsImagesMap = new Hashtable();

      ImageList.ImageCollection images = m_imageList.Images;

      m_bindingsImagesMap[ActionBindingMapKey]          = images[ActionBindingKey];
      m_bindingsImagesMap[AttrValBindingMapKey]         = images[DefaultBindingKey];
      System.Drawing.Image listImage                    = images[ListBindingKey];
      m_bindingsImagesMap[ListBindingMapKey]            = listImage;
      m_bindingsImagesMap[NavListBindingMapKey]         = listImage;
      m_bindingsImagesMap[MethodBindingMapKey]          = images[MethodBindingKey];
      m_bindingsImagesMap[TableBindingMapKey]           = images[TableBindingKey];
      m_bindingsImagesMap[TreeBindingMapKey]            = images[TreeBindingKey];
      m_bindingsImagesMap[DataCollectionMapKey]         = images[DataCollectionKey];
    }
  } // class
} // namespace
