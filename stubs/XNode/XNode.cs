// Stand-in for xNode (Siccity, namespace XNode): graphs of ScriptableObject nodes whose [Input] / [Output]
// fields get ports, wired in code as the graph asset would be. Only the members the game, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace XNode
{
    public abstract class NodeGraph : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();

        public T AddNode<T>() where T : Node
        {
            T node = ScriptableObject.CreateInstance<T>();
            node.name = typeof(T).Name;
            node.graph = this;
            nodes.Add(node);
            return node;
        }
    }

    public abstract class Node : ScriptableObject
    {
        public enum ShowBackingValue
        {
            Never,
            Unconnected,
            Always
        }

        public enum ConnectionType
        {
            Multiple,
            Override
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
            public ShowBackingValue backingValue = ShowBackingValue.Unconnected;
            public ConnectionType connectionType = ConnectionType.Multiple;
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
            public ShowBackingValue backingValue = ShowBackingValue.Never;
            public ConnectionType connectionType = ConnectionType.Multiple;
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class CreateNodeMenuAttribute : Attribute
        {
            public string menuName;

            public CreateNodeMenuAttribute(string menuName)
            {
                this.menuName = menuName;
            }
        }

        public NodeGraph graph;

        // Made on first use: one port for each [Input] / [Output] field.
        private Dictionary<string, NodePort> ports;

        public NodePort GetInputPort(string fieldName)
        {
            NodePort port;
            return Ports.TryGetValue(fieldName, out port) && port.IsInput ? port : null;
        }

        public NodePort GetOutputPort(string fieldName)
        {
            NodePort port;
            return Ports.TryGetValue(fieldName, out port) && port.IsOutput ? port : null;
        }

        private Dictionary<string, NodePort> Ports
        {
            get
            {
                if (ports == null)
                {
                    ports = MakePorts();
                }
                return ports;
            }
        }

        private Dictionary<string, NodePort> MakePorts()
        {
            var made = new Dictionary<string, NodePort>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = GetType(); type != null && type != typeof(Node); type = type.BaseType)
            {
                foreach (var info in type.GetFields(flags))
                {
                    if (made.ContainsKey(info.Name))
                    {
                        continue;
                    }
                    var input = info.GetCustomAttribute<InputAttribute>();
                    var output = info.GetCustomAttribute<OutputAttribute>();
                    if (input != null)
                    {
                        made[info.Name] = new NodePort(info.Name, this, true, input.connectionType);
                    }
                    else if (output != null)
                    {
                        made[info.Name] = new NodePort(info.Name, this, false, output.connectionType);
                    }
                }
            }
            return made;
        }
    }

    public class NodePort
    {
        private readonly List<NodePort> connections = new List<NodePort>();

        public string fieldName { get; }
        public Node node { get; }
        public bool IsInput { get; }
        public bool IsOutput
        {
            get { return !IsInput; }
        }
        public Node.ConnectionType connectionType { get; }

        public NodePort(string fieldName, Node node, bool isInput, Node.ConnectionType connectionType)
        {
            this.fieldName = fieldName;
            this.node = node;
            IsInput = isInput;
            this.connectionType = connectionType;
        }

        public bool IsConnected
        {
            get { return connections.Count > 0; }
        }

        // The port at the other end of the first connection.
        public NodePort Connection
        {
            get { return connections.Count > 0 ? connections[0] : null; }
        }

        public void Connect(NodePort port)
        {
            // Null, self and same-direction connections throw here, whereas xNode's
            // NodePort.Connect logs a warning and returns without connecting.
            if (port == null || port == this)
            {
                throw new ArgumentException("Cannot connect a port to null or to itself.", nameof(port));
            }
            if (port.IsInput == IsInput)
            {
                throw new ArgumentException("Cannot connect two ports of the same direction: " + fieldName + ", " + port.fieldName, nameof(port));
            }
            // A repeated connection returns silently here; xNode logs a warning before returning.
            if (connections.Contains(port))
            {
                return;
            }
            if (port.connectionType == Node.ConnectionType.Override)
            {
                port.ClearConnections();
            }
            if (connectionType == Node.ConnectionType.Override)
            {
                ClearConnections();
            }
            // Unlike xNode, neither node gets an OnCreateConnection call once the two ports are
            // linked.
            connections.Add(port);
            port.connections.Add(this);
        }

        private void ClearConnections()
        {
            foreach (var other in connections)
            {
                other.connections.Remove(this);
            }
            connections.Clear();
        }
    }
}
