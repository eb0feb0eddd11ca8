// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): a tree of elements read from UXML, their values and
// the events that the example host dispatches. Nothing is laid out or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }

    public class IStyle
    {
        public DisplayStyle display;
        public float opacity = 1;
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public class EventBase
    {
        internal bool stopped;
        public void StopPropagation() => stopped = true;
    }

    public class KeyDownEvent : EventBase { public KeyCode keyCode { get; set; } }
    public class ClickEvent : EventBase { }
    public class MouseOverEvent : EventBase { }
    public class MouseOutEvent : EventBase { }
    public class WheelEvent : EventBase { public Vector3 delta { get; set; } }

    public class ChangeEvent<T> : EventBase
    {
        public T previousValue { get; set; }
        public T newValue { get; set; }
    }

    public class VisualElement
    {
        readonly List<VisualElement> children = new();
        readonly List<(Type type, Action<EventBase> callback)> callbacks = new();
        bool enabledSelf = true;

        public string name { get; set; }
        public IStyle style { get; } = new();
        public object userData { get; set; }
        public VisualElement parent { get; private set; }
        public IEnumerable<VisualElement> Children() => children;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        public void SetEnabled(bool value) => enabledSelf = value;

        /// <summary>The element takes the keyboard.</summary>
        public void Focus() => Engine.SetFocus(this);

        public void Add(VisualElement child)
        {
            child.parent?.children.Remove(child);
            child.parent = this;
            children.Add(child);
        }

        internal void RemoveAt(int index)
        {
            children[index].parent = null;
            children.RemoveAt(index);
        }

        internal int childCount => children.Count;
        internal VisualElement this[int index] => children[index];

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase =>
            callbacks.Add((typeof(TEventType), evt => callback((TEventType)evt)));

        /// <summary>To the element, then up its parents until propagation stops; a callback's exception is logged.</summary>
        public void SendEvent(EventBase evt)
        {
            // Here callbacks run at once and the event climbs every parent, while Unity queues an
            // event sent this way and dispatches it later through its trickle-down and bubble-up
            // phases.
            for (var element = this; element != null && !evt.stopped; element = element.parent)
                foreach (var (type, callback) in element.callbacks.ToArray())
                    if (type == evt.GetType())
                        Invoke(() => callback(evt));
        }

        internal static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>The first element of the subtree, itself included, of that type and name.</summary>
        public T Q<T>(string name = null) where T : VisualElement
        {
            if (this is T match && (name == null || this.name == name)) return match;
            return children.Select(child => child.Q<T>(name)).FirstOrDefault(found => found != null);
        }
    }

    public class TemplateContainer : VisualElement { }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class Label : TextElement { }

    public class Button : TextElement
    {
        public event Action clicked;
        internal void Click() => Invoke(() => clicked?.Invoke());
    }

    /// <summary>A change of value raises ChangeEvent; SetValueWithoutNotify raises none.</summary>
    public class BaseField<TValueType> : VisualElement
    {
        TValueType current;
        public string label { get; set; }

        public TValueType value
        {
            get => current;
            set
            {
                // Here a ChangeEvent is raised even when the field is in no panel; Unity's
                // BaseField sets the value silently when the element is not attached to a panel.
                if (EqualityComparer<TValueType>.Default.Equals(current, value)) return;
                var previous = current;
                current = value;
                SendEvent(new ChangeEvent<TValueType> { previousValue = previous, newValue = value });
            }
        }

        public void SetValueWithoutNotify(TValueType newValue) => current = newValue;

        public void RegisterValueChangedCallback(EventCallback<ChangeEvent<TValueType>> callback) => RegisterCallback(callback);
    }

    public class TextField : BaseField<string>
    {
        internal bool selectAll;
        public TextField() => SetValueWithoutNotify("");
    }

    public class Toggle : BaseField<bool> { }

    public enum ScrollerVisibility { AlwaysVisible }

    public class ScrollView : VisualElement
    {
        public Vector2 scrollOffset { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public float scrollDecelerationRate { get; set; }
        public float elasticity { get; set; }
    }

    public enum SelectionType { Single }
    public enum CollectionVirtualizationMethod { DynamicHeight }
    public enum ListViewReorderMode { Animated }

    /// <summary>One item a entry of itemsSource, made by makeItem and bound by bindItem, inside its ScrollView.</summary>
    public class ListView : VisualElement
    {
        readonly ScrollView scrollView = new();
        public ListView() => Add(scrollView);

        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }
        public IList itemsSource { get; set; }
        public SelectionType selectionType { get; set; }
        public CollectionVirtualizationMethod virtualizationMethod { get; set; }
        public ListViewReorderMode reorderMode { get; set; }

        public void Rebuild()
        {
            while (scrollView.childCount > 0) scrollView.RemoveAt(0);
            RefreshItems();
        }

        /// <summary>Keeps the items it has, adds or removes to match, and binds them all again.</summary>
        public void RefreshItems()
        {
            // Here every entry gets an item of its own; Unity's virtualized ListView makes and
            // binds items only for the rows in view and reuses them on scroll.
            int count = itemsSource?.Count ?? 0;
            while (scrollView.childCount > count) scrollView.RemoveAt(scrollView.childCount - 1);
            while (scrollView.childCount < count) scrollView.Add(makeItem());
            for (var i = 0; i < count; i++) bindItem(scrollView[i], i);
        }
    }

    /// <summary>A view read from a UXML file: element types by tag name, name, text, label and display: none.</summary>
    public class VisualTreeAsset
    {
        XElement uxml;

        public static VisualTreeAsset Load(string path) => new() { uxml = XElement.Load(path) };

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer();
            foreach (var element in uxml.Elements()) container.Add(Build(element));
            return container;
        }

        static VisualElement Build(XElement xml)
        {
            VisualElement element = xml.Name.LocalName switch
            {
                "TextField" => new TextField(), "Button" => new Button(), "Label" => new Label(),
                "Toggle" => new Toggle(), "ListView" => new ListView(), "ScrollView" => new ScrollView(),
                _ => new VisualElement()
            };
            element.name = (string)xml.Attribute("name");
            if (element is TextElement textElement) textElement.text = (string)xml.Attribute("text") ?? "";
            if (element is TextField textField) textField.label = (string)xml.Attribute("label");
            if (element is Toggle toggle) toggle.label = (string)xml.Attribute("label");
            // Only display:none is read from the inline style here, while Unity's UXML loading
            // applies every inline property and the style sheets the file refers to.
            if (((string)xml.Attribute("style") ?? "").Replace(" ", "").Contains("display:none"))
                element.style.display = DisplayStyle.None;
            foreach (var child in xml.Elements()) element.Add(Build(child));
            return element;
        }
    }

    public class UIDocument : MonoBehaviour
    {
        VisualElement root;
        public VisualTreeAsset visualTreeAsset;

        /// <summary>The tree of its VisualTreeAsset.</summary>
        public VisualElement rootVisualElement => root ??= visualTreeAsset.Instantiate();
    }
}
