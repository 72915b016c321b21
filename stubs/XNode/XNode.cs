// Stand-in for xNode (XNode): node graphs as plain ScriptableObjects; no editor, ports are plain objects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    public class NodePort
    {
        public string fieldName { get; }
        public Node node { get; }
        public NodePort(string fieldName, Node node) { this.fieldName = fieldName; this.node = node; }
    }

    public abstract class Node : ScriptableObject
    {
        public enum ShowBackingValue { Never, Unconnected, Always }
        public enum ConnectionType { Multiple, Override }
        public enum TypeConstraint { None, Inherited, Strict, InheritedInverse, InheritedAny }

        [SerializeField] public NodeGraph graph;
        [SerializeField] public Vector2 position;

        /// <summary>
        /// This returns null silently. xNode's base GetValue also logs a warning that no override
        /// exists.
        /// </summary>
        public virtual object GetValue(NodePort port) => null;

        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;
            public TypeConstraint typeConstraint;
            public bool dynamicPortList;
            public InputAttribute(ShowBackingValue backingValue = ShowBackingValue.Unconnected, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            { this.backingValue = backingValue; this.connectionType = connectionType; this.typeConstraint = typeConstraint; this.dynamicPortList = dynamicPortList; }
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;
            public TypeConstraint typeConstraint;
            public bool dynamicPortList;
            public OutputAttribute(ShowBackingValue backingValue = ShowBackingValue.Never, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None, bool dynamicPortList = false)
            { this.backingValue = backingValue; this.connectionType = connectionType; this.typeConstraint = typeConstraint; this.dynamicPortList = dynamicPortList; }
        }

        /// <summary>
        /// These three attributes drop their arguments in this stub. xNode's versions keep them for
        /// its editor menus and node drawing.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class)] public class CreateNodeMenuAttribute : Attribute { public CreateNodeMenuAttribute(string menuName) { } public CreateNodeMenuAttribute(string menuName, int order) { } }
        [AttributeUsage(AttributeTargets.Class)] public class NodeTintAttribute : Attribute { public NodeTintAttribute(float r, float g, float b) { } public NodeTintAttribute(string hex) { } }
        [AttributeUsage(AttributeTargets.Class)] public class NodeWidthAttribute : Attribute { public NodeWidthAttribute(int width) { } }
    }

    public abstract class NodeGraph : ScriptableObject
    {
        [SerializeField] public List<Node> nodes = new List<Node>();

        public virtual Node AddNode(Type type)
        {
            var node = (Node)CreateInstance(type);
            node.graph = this;
            nodes.Add(node);
            return node;
        }
        public T AddNode<T>() where T : Node => (T)AddNode(typeof(T));
        /// <summary>
        /// Clear only empties the list in this stub. xNode's Clear also destroys the node objects
        /// while the application is playing.
        /// </summary>
        public virtual void Clear() => nodes.Clear();
    }
}
