// Stand-in for Normcore's SDK (Normal.Realtime) and its room server, which here lives in this process:
// rooms and client ids, one copy of each spawned prefab for each client, shared ownership, and the
// relay that writes each changed model and reads it into the same model of the other copies.
using System;
using System.Collections.Generic;
using System.Linq;
using Normal.Realtime.Serialization;
using UnityEngine;

namespace Normal.Realtime
{
    public class Realtime : MonoBehaviour
    {
        /// <summary>The host registers a builder per prefab name; this stands for the Resources folder.</summary>
        public static readonly Dictionary<string, Func<GameObject>> prefabs = new();
        internal Room room;
        public int clientID { get; private set; } = -1;
        public event Action<Realtime> didConnectToRoom, didDisconnectFromRoom;

        public struct InstantiateOptions
        {
            public bool ownedByClient, preventOwnershipTakeover, destroyWhenOwnerLeaves;
            public Realtime useInstance;
        }

        public void Connect(string roomName)
        {
            room = Room.Get(roomName);
            // Joins at once and raises didConnectToRoom before Connect returns, whereas Normcore
            // connects asynchronously and assigns clientID only once the server answers.
            clientID = room.nextClientID++;
            room.Join(this);
            didConnectToRoom?.Invoke(this);
        }

        public void Disconnect()
        {
            room.Leave(this);
            room = null;
            clientID = -1;
            didDisconnectFromRoom?.Invoke(this);
        }

        public static GameObject Instantiate(string prefabName, bool ownedByClient, bool preventOwnershipTakeover, bool destroyWhenOwnerLeaves, Realtime useInstance) =>
            Instantiate(prefabName, Vector3.zero, Quaternion.identity, new InstantiateOptions
            {
                ownedByClient = ownedByClient,
                preventOwnershipTakeover = preventOwnershipTakeover,
                destroyWhenOwnerLeaves = destroyWhenOwnerLeaves,
                useInstance = useInstance,
            });

        /// <summary>Makes a copy for each client in the room and returns the caller's.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, InstantiateOptions options)
        {
            var caller = options.useInstance ?? Room.rooms.Values.SelectMany(r => r.clients).First();
            return caller.room.Spawn(prefabName, position, rotation, options, caller);
        }

        /// <summary>Destroys every client's copy of a spawned object.</summary>
        public static void Destroy(GameObject obj) => obj.GetComponent<RealtimeView>().realtime.room.Despawn(obj);
    }

    /// <summary>An owner id that every copy of one object shares.</summary>
    internal class Owner
    {
        public int id = -1;
        public bool preventTakeover;
    }

    internal class Room
    {
        internal static readonly Dictionary<string, Room> rooms = new();
        internal int nextClientID;
        internal readonly List<Realtime> clients = new();
        readonly List<Spawned> spawned = new();

        class Spawned
        {
            public string prefab;
            public bool destroyWhenOwnerLeaves;
            public Vector3 position;
            public Quaternion rotation;
            public readonly Dictionary<Realtime, GameObject> copies = new();
        }

        internal static Room Get(string name) => rooms.TryGetValue(name, out var room) ? room : rooms[name] = new Room();

        internal static void Reset()
        {
            rooms.Clear();
            Realtime.prefabs.Clear();
        }

        /// <summary>A client that joins later gets copies of what is there, read from the full state.</summary>
        internal void Join(Realtime client)
        {
            clients.Add(client);
            foreach (var s in spawned)
            {
                var from = Models(s.copies.Values.First());
                var to = Models(Copy(s, client));
                for (int i = 0; i < to.Count; i++) to[i].Receive(from[i].Send(true), true);
            }
        }

        internal void Leave(Realtime client)
        {
            clients.Remove(client);
            foreach (var s in spawned.ToList())
            {
                bool owned = s.copies.Values.First().GetComponent<RealtimeView>().owner == client.clientID;
                if (s.copies.Remove(client, out var copy)) UnityEngine.Object.Destroy(copy);
                if (!(owned && s.destroyWhenOwnerLeaves) && s.copies.Count > 0) continue;
                Despawn(s);
            }
        }

        internal void Despawn(GameObject copy) => Despawn(spawned.First(s => s.copies.ContainsValue(copy)));

        void Despawn(Spawned s)
        {
            foreach (var copy in s.copies.Values) UnityEngine.Object.Destroy(copy);
            spawned.Remove(s);
        }

        internal GameObject Spawn(string prefab, Vector3 position, Quaternion rotation, Realtime.InstantiateOptions options, Realtime caller)
        {
            var s = new Spawned { prefab = prefab, destroyWhenOwnerLeaves = options.destroyWhenOwnerLeaves, position = position, rotation = rotation };
            spawned.Add(s);
            foreach (var client in clients) Copy(s, client);
            var owner = s.copies[caller].GetComponent<RealtimeView>().cell;
            owner.id = options.ownedByClient ? caller.clientID : -1;
            owner.preventTakeover = options.preventOwnershipTakeover;
            return s.copies[caller];
        }

        /// <summary>A client whose Realtime is inactive stands for another game: its copies are inactive.</summary>
        GameObject Copy(Spawned s, Realtime client)
        {
            var copy = Realtime.prefabs[s.prefab]();
            if (!client.gameObject.activeInHierarchy) copy.SetActive(false);
            copy.transform.position = s.position;
            copy.transform.rotation = s.rotation;
            var first = s.copies.Values.FirstOrDefault();
            var view = copy.GetComponent<RealtimeView>();
            // Every copy is given the first copy's Owner object, so an ownership change shows on
            // all copies immediately; in Normcore ownership travels through the room server
            // instead.
            Share<RealtimeView>(copy, first, (v, f) => { v.realtime = client; v.cell = f?.cell ?? v.cell; });
            Share<RealtimeTransform>(copy, first, (t, f) => { t.realtime = client; t.view = view; t.cell = f?.cell ?? t.cell; });
            foreach (var holder in copy.Below<IModelHolder>(false)) holder.NewModel();
            s.copies[client] = copy;
            return copy;
        }

        static void Share<T>(GameObject copy, GameObject first, Action<T, T> share)
        {
            var mine = copy.Below<T>(false).ToList();
            var theirs = first?.Below<T>(false).ToList();
            for (int i = 0; i < mine.Count; i++) share(mine[i], theirs == null ? default : theirs[i]);
        }

        static List<RealtimeModel> Models(GameObject copy) => copy.Below<IModelHolder>(false).Select(h => h.model).ToList();

        /// <summary>Called by the frame loop, so it does not hang on a copy's object being active.</summary>
        internal static void Relay()
        {
            foreach (var s in rooms.Values.SelectMany(r => r.spawned))
                foreach (var copy in s.copies.Values)
                {
                    var models = Models(copy);
                    for (int i = 0; i < models.Count; i++)
                        if (models[i].Send(false) is { } bytes)
                            foreach (var other in s.copies.Values.Where(c => c != copy)) Models(other)[i].Receive(bytes, false);
                }
        }
    }

    public class RealtimeView : MonoBehaviour
    {
        public Realtime realtime;
        internal Owner cell = new();
        public int owner => cell.id;
        public bool isOwnedLocallyInHierarchy => owner != -1 && owner == realtime?.clientID;
    }

    /// <summary>Its own owner when set, else its view's. A scene object's realtime is set by the scene.</summary>
    public class RealtimeTransform : MonoBehaviour
    {
        public Realtime realtime;
        internal RealtimeView view;
        internal Owner cell = new();
        public int ownerIDInHierarchy => cell.id != -1 || view == null ? cell.id : view.owner;
        public bool isOwnedLocallyInHierarchy => ownerIDInHierarchy != -1 && ownerIDInHierarchy == realtime?.clientID;

        /// <summary>Refused while another client holds it with preventOwnershipTakeover.</summary>
        public void RequestOwnership()
        {
            int holder = ownerIDInHierarchy;
            if (holder != -1 && holder != realtime.clientID && view != null && view.cell.preventTakeover) return;
            cell.id = realtime.clientID;
        }

        public void ClearOwnership() => cell.id = -1;
    }

    internal interface IModelHolder
    {
        RealtimeModel model { get; }
        void NewModel();
    }

    public abstract class RealtimeComponent<TModel> : MonoBehaviour, IModelHolder where TModel : RealtimeModel, new()
    {
        TModel _model;
        public TModel model
        {
            get => _model;
            set
            {
                var previous = _model;
                _model = value;
                OnRealtimeModelReplaced(previous, value);
            }
        }

        protected virtual void OnRealtimeModelReplaced(TModel previousModel, TModel currentModel) { }
        RealtimeModel IModelHolder.model => _model;
        void IModelHolder.NewModel() => model = new TModel();
    }

    public abstract class RealtimeModel
    {
        protected RealtimeModel(object parent, object context) { }
        protected virtual void OnParentReplaced(RealtimeModel previousParent, RealtimeModel currentParent) { }
        // Lengths are measured anew for every write here, so there is no cached length to clear.
        protected void InvalidateReliableLength() { }
        protected void InvalidateContextLength(StreamContext context) { }
        protected abstract int WriteLength(StreamContext context);
        protected abstract void Write(WriteStream stream, StreamContext context);
        protected abstract void Read(ReadStream stream, StreamContext context);

        /// <summary>The model's changes, or its full state; null when there is nothing to send.</summary>
        internal byte[] Send(bool fullModel)
        {
            var context = new StreamContext { fullModel = fullModel };
            var bytes = new byte[WriteLength(context)];
            if (bytes.Length == 0) return null;
            Write(new WriteStream(bytes), context);
            return bytes;
        }

        internal void Receive(byte[] bytes, bool fullModel) => Read(new ReadStream(bytes), new StreamContext { fullModel = fullModel });
    }

    public class ReliableProperty<T>
    {
        readonly uint propertyID;
        T _value;
        bool unsent;

        public ReliableProperty(uint propertyID, T value)
        {
            this.propertyID = propertyID;
            _value = value;
        }

        /// <summary>Setting it marks it unsent.</summary>
        public T value
        {
            get => _value;
            set
            {
                _value = value;
                unsent = true;
            }
        }

        bool Due(StreamContext context) => unsent || context.fullModel;
        public int WriteLength(StreamContext context) => Due(context) ? WriteStream.PropertyLength(_value) : 0;

        public bool Write(WriteStream stream, StreamContext context)
        {
            if (!Due(context)) return false;
            stream.WriteProperty(propertyID, _value);
            if (!context.fullModel) unsent = false;
            return true;
        }

        /// <summary>True when the value changed.</summary>
        public bool Read(ReadStream stream, StreamContext context)
        {
            var read = (T)stream.ReadValue(typeof(T));
            bool changed = !EqualityComparer<T>.Default.Equals(read, _value);
            _value = read;
            return changed;
        }

        // Nothing here subscribes to a parent's callbacks, so there is nothing to drop.
        public void UnsubscribeCallback() { }
    }

    public class RealtimeModelAttribute : Attribute { }

    public class RealtimePropertyAttribute : Attribute
    {
        public RealtimePropertyAttribute(uint propertyID, bool reliable, bool createDidChangeEvent) { }
    }
}

namespace Normal.Realtime.Serialization
{
    using System.IO;
    using System.Text;

    public class StreamContext
    {
        /// <summary>True when the full state is wanted, not only what is unsent.</summary>
        public bool fullModel;
    }

    /// <summary>Each property as its id, the length of its value and the value.</summary>
    public class WriteStream
    {
        readonly BinaryWriter writer;
        public WriteStream(byte[] buffer) { writer = new BinaryWriter(new MemoryStream(buffer)); }

        static byte[] Encode(object value) => value switch
        {
            string s => Encoding.UTF8.GetBytes(s),
            float f => BitConverter.GetBytes(f),
            int i => BitConverter.GetBytes(i),
            bool b => BitConverter.GetBytes(b),
            _ => Array.Empty<byte>(),
        };

        internal static int PropertyLength(object value) => 8 + Encode(value).Length;

        internal void WriteProperty(uint propertyID, object value)
        {
            var bytes = Encode(value);
            writer.Write(propertyID);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
    }

    public class ReadStream
    {
        readonly BinaryReader reader;
        int length;
        public ReadStream(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }

        /// <summary>False at the end of the stream.</summary>
        public bool ReadNextPropertyID(out uint propertyID)
        {
            propertyID = 0;
            if (reader.BaseStream.Position >= reader.BaseStream.Length) return false;
            propertyID = reader.ReadUInt32();
            length = reader.ReadInt32();
            return true;
        }

        public void SkipProperty() => reader.ReadBytes(length);

        internal object ReadValue(Type type)
        {
            var bytes = reader.ReadBytes(length);
            return Type.GetTypeCode(type) switch
            {
                TypeCode.String => Encoding.UTF8.GetString(bytes),
                TypeCode.Single => BitConverter.ToSingle(bytes),
                TypeCode.Int32 => BitConverter.ToInt32(bytes),
                _ => (object)BitConverter.ToBoolean(bytes),
            };
        }
    }
}
