/*
 * Hands out Packets and takes them back for reuse. Each packet from Spawn is tracked in a used
 * list. Despawn resets it and moves it to a free list. Spawn picks the free packet whose capacity
 * fits the request most tightly, or makes a new one. Packets above 8192 bytes are never kept in
 * the free list. A single lock guards both lists, so Spawn and Despawn can be called from
 * different threads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo {
    public class PacketPool {
        private const int DEFAULT_CAPACITY = 0;
        private const int DEFAULT_PACKET_CAPACITY = 128;
        /// <summary>
        /// A request larger than this is served by a fresh packet. A returned packet whose Capacity
        /// exceeds it is closed instead of being kept.
        /// </summary>
        private const int UNPOOLABLE_SIZE = 8192;

        /// <summary>
        /// With the default of 0, the pool starts empty and grows only as Spawn creates packets.
        /// </summary>
        public PacketPool(int defaultCapacity = DEFAULT_CAPACITY) {
            Reserve(defaultCapacity);
        }

        public int TotalCount { get { return FreeCount + UsedCount; } }
        public int FreeCount { get { return freePackets.Count; } }
        public int UsedCount { get { return usedPackets.Count; } }
        /// <summary>
        /// Sums Capacity, not Length, so this reports memory held rather than bytes in use.
        /// </summary>
        public long FreeByteSize {
            get {
                var total = 0L;
                for(int i = 0; i < freePackets.Count; ++i) {
                    total += freePackets[i].Capacity;
                }
                return total;
            }
        }
        public long UsedByteSize {
            get {
                var total = 0L;
                for(int i = 0; i < usedPackets.Count; ++i) {
                    total += usedPackets[i].Capacity;
                }
                return total;
            }
        }

        // 핸들링이 용이하도록 풀이 비어 있으면 하나를 만들어서 일단 내보낸다.
        public Packet Spawn(int capacity = DEFAULT_PACKET_CAPACITY) {
            // A request of exactly 8192 is still pooled. Larger packets are not added to
            // usedPackets.
            if (capacity > UNPOOLABLE_SIZE) {
                return new Packet(capacity);
            }

            lock (lockObj) {
                var packet = FetchPacket(capacity);
                if (packet == null) {
                    packet = new Packet(capacity);
                }

                // Newly created packets are recorded too, so Despawn later accepts them.
                usedPackets.Add(packet);
                return packet;
            }
        }

        public void Despawn(Packet packet) {
            // This checks the packet's current Capacity, not the size asked for at Spawn. A pooled
            // packet that grew past 8192 through writes is closed here and not reused.
            if (packet.Capacity > UNPOOLABLE_SIZE) {
                lock (lockObj) {
                    usedPackets.Remove(packet);
                }
                packet.Close();
                return;
            }

            lock (lockObj) {
                // Remove fails for a packet this pool did not hand out, or one already despawned.
                // A double Despawn therefore logs an error and never puts a packet into the free
                // list twice.
                if (!usedPackets.Remove(packet)) {
                    Debug.LogError("PacketPool.Despawn(): The packet is not from this pool");
                    return;
                }

                packet.Reset();
                freePackets.Add(packet);
            }
        }

        /// <summary>
        /// The whole batch is handled under one lock. The caller's list is emptied at the end, even
        /// for entries that were rejected.
        /// </summary>
        public void Despawn(List<Packet> packets) {
            lock (lockObj) {
                for(int i = 0; i < packets.Count; ++i) {
                    var packet = packets[i];
                    if (packet.Capacity > UNPOOLABLE_SIZE) {
                        usedPackets.Remove(packet);
                        packet.Close();
                        continue;
                    }

                    if (!usedPackets.Remove(packet)) {
                        Debug.LogError("PacketPool.Despawn(): The packet is not from this pool");
                        continue;
                    }

                    packet.Reset();
                    freePackets.Add(packet);
                }
            }
            packets.Clear();
        }

        /// <summary>
        /// Packets are dropped from tracking without being closed. Any packet still held by a
        /// caller will afterwards be rejected by Despawn.
        /// </summary>
        public void Clear() {
            lock (lockObj) {
                freePackets.Clear();
                usedPackets.Clear();
            }
        }

        /// <summary>
        /// Tops the free list up to count rather than adding count. With 2 free, Reserve(5) adds 3
        /// packets of 128 bytes.
        /// </summary>
        private void Reserve(int count) {
            lock(lockObj) {
                if (freePackets.Count >= count) return;
                var diffCount = count - freePackets.Count;
                for (int i = 0; i < diffCount; ++i) {
                    freePackets.Add(new Packet(DEFAULT_PACKET_CAPACITY));
                }
            }
        }

        /// <summary>
        /// Returns the free packet with the smallest Capacity, or null when the free list is empty.
        /// The first of equal candidates wins.
        /// </summary>
        private Packet FindMinimumPacket() {
            Packet found = null;
            long minimumCapacity = long.MaxValue;
            for(int i = 0; i < freePackets.Count; ++i) {
                var pkt = freePackets[i];
                if (pkt.Capacity < minimumCapacity) {
                    minimumCapacity = pkt.Capacity;
                    found = pkt;
                }
            }
            return found;
        }

        /// <summary>
        /// Best fit, which the caller must run under the lock. With free capacities 128, 256 and
        /// 1024 and a request of 200, 256 is chosen (56 left over). With none large enough, it
        /// returns null.
        /// </summary>
        private Packet FetchPacket(int requiredCapacity) {
            var foundIdx = -1;
            var minimumRemain = long.MaxValue;
            for (int i = 0; i < freePackets.Count; ++i) {
                var packet = freePackets[i];
                if (requiredCapacity <= packet.Capacity) {
                    var remain = packet.Capacity - requiredCapacity;
                    if (remain < minimumRemain) {
                        minimumRemain = remain;
                        foundIdx = i;
                    }
                }
            }

            if (foundIdx != -1) {
                var packet = freePackets[foundIdx];
                freePackets.SwitchingRemoveAt(foundIdx);
                return packet;
            }

            return null;
        }

        private object lockObj = new object();
        private List<Packet> freePackets = new List<Packet>();
        private List<Packet> usedPackets = new List<Packet>();
    }
}
