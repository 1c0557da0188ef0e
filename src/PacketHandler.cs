/*
 * Adds reliability, duplicate filtering and resends on top of a raw send delegate for peer-to-peer
 * messages. Send picks a protocol per message type with GetProtocol. Unreliable packets are sent
 * once or twice; reliable ones are numbered and kept in a static waiting buffer, which DoUpdate
 * resends with back-off until an ack removes them or they time out. GotData sorts incoming bytes
 * by their first byte into envelopes, acks, calls and answers. It drops duplicates using
 * per-sender received numbers, and acks reliable envelopes either directly or by queueing the
 * number for WriteSyncData to inject into sync data, where ReadSyncData on the other side reads it
 * back. Most state is static, so all instances share counters, buffers and packet numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;

public class PacketHandler
{
    // The resend delay needed is equal to the estimated round trip time (RTT).
    // You could measure RTT per packet type and per peer, but I just use the latest ping as RTT.
    const float RESEND_DELAY_EXPECTED_FACTOR = 1.8f; // Expect extra delay
    /// <summary>
    /// Final resend delay is clamped to between 0.1 and 0.8 s; 0.4 s is used when the receiver is
    /// not a known peer.
    /// </summary>
    const float RESEND_DELAY_MIN = 0.1f;  // Low input lag is oke, it is designed for this
    const float RESEND_DELAY_MAX = 0.8f;
    const float RESEND_DELAY_DEFAULT = 0.4f;

    const float RESEND_TIMEOUT = 5f;              // Timeout for receiving ack packets
    const float RESEND_DELAY_SLOW_FACTOR = 1.5f;  // Delay slow down per resend

    /// <summary>
    /// Received packet numbers are forgotten after this many seconds. A copy arriving later is
    /// treated as new.
    /// </summary>
    const float KEEP_RECEIVED = 3f;   // How long to keep packet nrs

    /// <summary>
    /// Exactly this many ints are written and read per sync block, padded with -1.
    /// </summary>
    const int MAX_ACKS_INJECT = 10;
    const int MAX_WAITING_PACKETS = 128;

    const byte PACKET_ENVELOPE = 0;
    const byte PACKET_ACK = 1;
    const byte PACKET_CALL = 2;
    const byte PACKET_ANSWER = 3;

    public delegate void SendPacketDelegate(byte[] bytes, EndPoint endpoint, int connectionId);
    private SendPacketDelegate SendPacket;

    public delegate void ReceivedCallDelegate(byte callNr);
    private ReceivedCallDelegate ReceivedCall;

    /// <summary>
    /// Shared by every instance and every receiver, so numbers are unique per process rather than
    /// per connection. Only the constructor resets it.
    /// </summary>
    static int nextPacketNr = 0;
    static float lastTimeBookkeeping = 0f;

    static int nRelSent = 0, nUnrelSent = 0;
    static int nRelReceived = 0, nUnrelReceived = 0, nNonDupReceived = 0;
    static int nRelResent = 0, nPRelResent = 0, nDuplicates = 0;

    /// <summary>
    /// Protocols with a packet number take part in duplicate detection. The three reliable ones are
    /// buffered for resend and get an ack. RELIABLE_NEW also ignores packets older than the newest
    /// one seen for the same message type, and RELIABLE_INJECT sends its ack inside sync data.
    /// </summary>
    enum MessageProtocol
    {
        UNRELIABLE,
        UNRELIABLE_NO_DUP,
        UNRELIABLE_TWICE,

        RELIABLE_NEW,
        RELIABLE,
        RELIABLE_INJECT
    }

    class ReceivedPacketsOfPeer
    {
        /// <summary>
        /// Used only for duplicate detection; entries expire in DoUpdate after KEEP_RECEIVED
        /// seconds.
        /// </summary>
        public Dictionary<int, float> receivedPackets;  // packetNr => timestamp
        public Dictionary<Msg, int> lastPacketNr;      // msg => packetNr

        public ReceivedPacketsOfPeer()
        {
            receivedPackets = new Dictionary<int, float>();
            lastPacketNr = new Dictionary<Msg, int>();
        }

        public void Clear()
        {
            receivedPackets.Clear();
            lastPacketNr.Clear();
        }
    }

    /// <summary>
    /// Keyed by envelope sender id; entries are created when that sender's first numbered packet
    /// arrives.
    /// </summary>
    static Dictionary<string, ReceivedPacketsOfPeer> receivedPackets = new Dictionary<string, ReceivedPacketsOfPeer>();

    static Dictionary<string, Queue<int>> acksToInject = new Dictionary<string, Queue<int>>();

    /// <summary>
    /// Slots become null when a packet is acked or times out; waitingPacketsLength is one past the
    /// highest used slot, so loops can stop early, and nWaitingPackets counts non-null slots.
    /// </summary>
    static WaitingPacket[] waitingPackets = new WaitingPacket[MAX_WAITING_PACKETS];    // Things that should still be sent
    static int waitingPacketsLength = 0;
    static int nWaitingPackets = 0;

    /// <summary>
    /// A reliable packet kept for resending: its bytes and destination are stored as sent, and the
    /// timing fields drive back-off and timeout.
    /// </summary>
    class WaitingPacket
    {
        public int packetNr;

        public byte[] bytes;
        public EndPoint endpoint;
        public int connectionId;

        public float timeResend;
        public float timeSentFirst;
        public float delayFactor;   // Just multiply delay
        public string receiver;
        public int resent;
        private int waitingPacketsIndex;

        private WaitingPacket() { }

        public static WaitingPacket Create(int _packetNr, byte[] _bytes, EndPoint _endpoint, int _connectionId, string _receiver)
        {
            WaitingPacket waitingPacket = new WaitingPacket();
            waitingPacket.packetNr = _packetNr;
            waitingPacket.bytes = _bytes;
            waitingPacket.endpoint = _endpoint;
            waitingPacket.connectionId = _connectionId;
            waitingPacket.receiver = _receiver;

            waitingPacket.waitingPacketsIndex = -1;
            // Takes the first free slot, so freed slots are reused before the buffer grows.
            for (int i = 0; i < MAX_WAITING_PACKETS; i++)
            {
                if (waitingPackets[i] == null)
                {
                    waitingPackets[i] = waitingPacket;
                    if (i >= waitingPacketsLength) waitingPacketsLength = i + 1;
                    waitingPacket.waitingPacketsIndex = i;
                    nWaitingPackets++;
                    break;
                }
            }
            // With all 128 slots taken, the local peer leaves the session. The packet is still
            // returned but sits in no slot.
            if (waitingPacket.waitingPacketsIndex == -1)
            {
                Debug.LogError("Too many waiting packets");
                P2P.RemoveSelf(DisconnectReason.TIMEOUT_PACKETBUFFER);
            }

            return waitingPacket;
        }

        public void Send(PacketHandler packetHandler)
        {
            packetHandler.SendPacket(bytes, endpoint, connectionId);
            // Only the first send sets the start time and back-off factor; resends keep them.
            if (resent == 0)
            {
                timeSentFirst = Time.realtimeSinceStartup;
                delayFactor = 1f;
            }

            // Choose delay:
            float delay = 0f;
            Peer peer = Peer.Get(receiver);
            if (peer != null)
            {
                // Example: ping 0.05 gives (0.05 + 0.0167) × 1.8 ≈ 0.12 s, within the clamp; ping
                // 0.5 gives ≈ 0.93 s, clamped to 0.8 s.
                delay = peer.ping + 1f / 60f; // Expect some delay on other side
                delay *= RESEND_DELAY_EXPECTED_FACTOR; // Use extra
            }
            else
            {
                delay = RESEND_DELAY_DEFAULT;
            }
            delay = Mathf.Clamp(delay, RESEND_DELAY_MIN, RESEND_DELAY_MAX);

            if (UIScreen.IsDebugHudEnabled("net")) AddResendDelay(delay);

            // New delay:
            timeResend = Time.realtimeSinceStartup + delayFactor * delay;

            // Timeout:
            if (timeSentFirst < timeResend - RESEND_TIMEOUT)
            {
                // Gives up once the next resend would come more than 5 s after the first send.
                // Example at 0.8 s: sends at 0, 0.8, 2.0 and 3.8 s; the 3.8 s send sets the next
                // time to 6.5 s, so the packet is dropped after that fourth send.
                RemoveWaitingPacket(waitingPacketsIndex);
            }
        }

        public void ResendIfNeeded(PacketHandler packetHandler)
        {
            // timeResend stays 0 until Send has run once, so a packet that was never sent is not
            // resent here.
            if (timeResend < Time.realtimeSinceStartup && timeResend > 0f) // Timeout?
            {
                nRelResent++;
                if (resent == 0) nPRelResent++;
                resent++;

                // Each resend multiplies the wait by 1.5: 1, 1.5, 2.25, 3.375 times the delay.
                delayFactor *= RESEND_DELAY_SLOW_FACTOR; // Exponential Back-off
                Send(packetHandler);
            }
        }
    }

    private static void RemoveWaitingPacket(int remove)
    {
        waitingPackets[remove] = null;
        nWaitingPackets--;
        // Removing the last used slot shrinks the length past trailing empty slots. Example: slots
        // 0, 1 and 3 used, length 4; removing 3 gives length 2.
        if (remove == waitingPacketsLength - 1)
        {
            for (int last = remove; last >= 0; last--)
            {
                if (waitingPackets[last] != null) break;
                waitingPacketsLength = last;
            }
        }
    }

    private static float[] resendDelaysPrev = new float[10];
    private static int resendDelaysPrevIndex = 0;
    private static void AddResendDelay(float delay)
    {
        // Ring of the last ten delays for the debug HUD; the index moves before the write, so the
        // first value lands in slot 1.
        resendDelaysPrevIndex++;
        if (resendDelaysPrevIndex >= resendDelaysPrev.Length) resendDelaysPrevIndex = 0;
        resendDelaysPrev[resendDelaysPrevIndex] = delay;
    }

    public static bool syncUnreliableTwice = false;
    public static bool syncInjectAcks = true;

    public PacketHandler(SendPacketDelegate _sendPacket, ReceivedCallDelegate _receivedCall)
    {
        // Resets statistics and numbering shared by all instances; the waiting and received
        // buffers are only emptied by Clear.
        nRelSent = nUnrelSent = nRelReceived = nUnrelReceived = nNonDupReceived = nRelResent = nPRelResent = nDuplicates = 0;
        nextPacketNr = 0;
        lastTimeBookkeeping = 0f;
        SendPacket = _sendPacket;
        ReceivedCall = _receivedCall;
    }

    public void Clear()
    {
        // Drops every unacked packet without sending it again and forgets all received numbers and
        // queued acks.
        for (int i = 0; i < waitingPacketsLength; i++)
        {
            waitingPackets[i] = null;
        }
        waitingPacketsLength = 0;
        nWaitingPackets = 0;
        foreach ( KeyValuePair<string, ReceivedPacketsOfPeer> entry in receivedPackets )
        {
            if (entry.Value != null) entry.Value.Clear();
        }
        receivedPackets.Clear();
        foreach (KeyValuePair<string, Queue<int>> entry in acksToInject)
        {
            if (entry.Value != null) entry.Value.Clear();
        }
        acksToInject.Clear();
    }

    public void DoUpdate()
    {
        // Clean up packetNr-received-Dictionaries:
        if (lastTimeBookkeeping < Time.realtimeSinceStartup - 1f)
        {
            // Runs at most once per second.
            float keepGoneAfter = Time.realtimeSinceStartup - KEEP_RECEIVED; // Forget packets older than this

            List<int> remove = new List<int>();

            foreach (KeyValuePair<string, ReceivedPacketsOfPeer> entry in receivedPackets)
            {
                ReceivedPacketsOfPeer received = entry.Value;

                foreach (KeyValuePair<int, float> received2 in received.receivedPackets)
                {
                    if (received2.Value < keepGoneAfter) remove.Add(received2.Key);
                }
                for (int i = 0; i < remove.Count; i++) received.receivedPackets.Remove(remove[i]);
                remove.Clear();
            }

            lastTimeBookkeeping = Time.realtimeSinceStartup;
        }

        // Resend waiting packets:
        for (int i = 0; i < waitingPacketsLength; i++)
        {
            // Each packet checks its own resend time, and a send may free its slot through the
            // timeout.
            if (waitingPackets[i] != null)
            {
                waitingPackets[i].ResendIfNeeded(this);
            }
        }
    }

    public void Send(Envelope envelope, EndPoint endpoint, int connectionId)
    {
        // Get protocol to use for sending:
        MessageProtocol protocol = GetProtocol(envelope.message.msg);

        // The receiver works out the same flags from the message type in GotData, so both sides
        // need the same syncUnreliableTwice and syncInjectAcks settings.
        bool isReliable = (protocol == MessageProtocol.RELIABLE) || (protocol == MessageProtocol.RELIABLE_NEW) || (protocol == MessageProtocol.RELIABLE_INJECT);
        bool hasPacketNr = isReliable || (protocol == MessageProtocol.UNRELIABLE_NO_DUP) || (protocol == MessageProtocol.UNRELIABLE_TWICE);

        // Give message an unique number:
        if (hasPacketNr)
        {
            // The number is written before serialising so that it is inside the bytes that get
            // resent.
            envelope.packetNr = nextPacketNr++;
        }

        string receiver = envelope.receiver;
        byte[] bytes = envelope.ToBytes(true, 0);

        // Setup resend or duplicate packets sending:
        WaitingPacket waitingPacket = null;
        // A reliable packet is buffered and sent right away; from then on only DoUpdate resends
        // it.
        if (isReliable)
        {
            // Reliable packets, must get through:

            waitingPacket = WaitingPacket.Create(envelope.packetNr, bytes, endpoint, connectionId, receiver);
            waitingPacket.Send(this);

            nRelSent++;
        }
        else
        {
            // Send more then once:
            for (int i = 0; i < (protocol == MessageProtocol.UNRELIABLE_TWICE ? 2 : 1); i++)
            {
                // With UNRELIABLE_TWICE the same bytes are sent twice, and the receiver's
                // packet-number check drops the second copy.
                SendPacket(bytes, endpoint, connectionId);
                nUnrelSent++;
            }
        }
    }

    public int GetSyncDataSize()
    {
        // Add to Player:
        if (!syncInjectAcks) return 0;
        // Reserves MAX_ACKS_INJECT ints in each sync block; 0 when acks are not injected.
        return MAX_ACKS_INJECT;
    }
    /// <summary>
    /// Writes ten -1 slots when no queue exists for this receiver.
    /// Acks beyond ten stay queued for the next write.
    /// </summary>
    public void WriteSyncData(int[] data, ref int d, string receiver)
    {
        if (!syncInjectAcks) return;

        Queue<int> acks = null;
        acksToInject.TryGetValue(receiver, out acks);
        int acksToWriteLength = 0;
        if (acks != null)
        {
            // Set
            acksToWriteLength = Mathf.Min(acks.Count, MAX_ACKS_INJECT);
            int i;
            for (i = 0; i < acksToWriteLength; i++)
            {
                data[d++] = acks.Dequeue();
            }
        }

        // Clear
        for (int j = 0; j < MAX_ACKS_INJECT - acksToWriteLength; j++)
        {
            data[d++] = -1;
        }
    }
    public void ReadSyncData(int[] data, ref int d)
    {
        if (!syncInjectAcks) return;

        // Reads exactly the ten slots WriteSyncData wrote; the -1 padding is ignored by GotAck.
        for (int i = 0; i < MAX_ACKS_INJECT; i++)
        {
            GotAck(data[d++]);
        }
    }

    MessageProtocol GetProtocol(Msg msg)
    {
        MessageProtocol unreliableProtocol;
        // The two flags only affect P2P_SYNC, and then only through the syncPacketSendReliable
        // switch below.
        unreliableProtocol = syncUnreliableTwice ? MessageProtocol.UNRELIABLE_TWICE : MessageProtocol.UNRELIABLE;

        MessageProtocol reliableProtocol;
        reliableProtocol = syncInjectAcks ? MessageProtocol.RELIABLE_INJECT : MessageProtocol.RELIABLE_NEW;

        MessageProtocol result;
        switch (msg)
        {
            case Msg.P2P_STATE_COMPARE:
            case Msg.P2P_TIME_ALIGN:
            case Msg.P2P_SOON_FRAME:
            case Msg.P2P_TIMED: // P2P_TIMED is not spammy
                result = MessageProtocol.RELIABLE;
                break;
            case Msg.P2P_SYNC:
                result = PeerImplementation.syncPacketSendReliable ? reliableProtocol : unreliableProtocol;
                break;
            case Msg.P2P_PING:
                result = MessageProtocol.UNRELIABLE;
                break;

            case Msg.P2P_PONG: // Resend not possible with NO_DUP, the receiver only knows of packetNr's we have received
            case Msg.P2P_READY:
            case Msg.MP_OUT_OF_SYNC:
                result = MessageProtocol.RELIABLE;
                break;
            case Msg.PEER_CHANGE_SETTING:
            case Msg.PEER_SEL_RESET:
            case Msg.PEER_SET_SETTINGS:
                result = MessageProtocol.RELIABLE_NEW;
                break;
            default:
                result = MessageProtocol.RELIABLE;
                break;
        }

        return result;
    }

    public void GotData(byte[] bytes, Action<Envelope> funcDoProcess, Action<byte[]> funcSendBack)
    {
        // Byte 0 selects the packet type. Envelope, ack, call and answer packets each have their
        // own layout below.
        if (bytes == null || bytes.Length < 1)
        {
            Debug.LogWarning("Got empty packet");
            return;
        }
        byte packetType = bytes[0];

        if (packetType == PACKET_ENVELOPE)
        {
            Envelope envelope = Envelope.FromBytes(bytes, true);
            int packetNr = envelope.packetNr;
            Msg msg = envelope.message.msg;
            string sender = envelope.sender;

            MessageProtocol protocol = GetProtocol(msg);
            // Same classification as in Send, derived from the message type, since the envelope
            // does not carry its protocol.
            bool hasPacketNr = protocol == MessageProtocol.RELIABLE || protocol == MessageProtocol.RELIABLE_NEW || protocol == MessageProtocol.RELIABLE_INJECT || protocol == MessageProtocol.UNRELIABLE_NO_DUP || protocol == MessageProtocol.UNRELIABLE_TWICE;
            bool isReliable = (protocol == MessageProtocol.RELIABLE) || (protocol == MessageProtocol.RELIABLE_NEW) || (protocol == MessageProtocol.RELIABLE_INJECT);

            bool process = true;

            // Detect duplicate packets:
            if (hasPacketNr)
            {
                ReceivedPacketsOfPeer received;
                if (!receivedPackets.TryGetValue(sender, out received))
                {
                    received = new ReceivedPacketsOfPeer();
                    receivedPackets[sender] = received;
                }
                // A repeated number is not processed again, but a reliable one is still acked
                // below, so a lost ack can be replaced.
                if (received.receivedPackets.ContainsKey(packetNr)) // Duplicate packet
                {
                    process = false;
                    nDuplicates++;
                }
                else
                {
                    // Save:
                    nNonDupReceived++;
                    bool old = false;
                    // Example: type X numbered 12 is stored, then a late copy numbered 9 arrives;
                    // lastPacketNr stays 12 and 9 is not recorded as received.
                    if (protocol == MessageProtocol.RELIABLE_NEW)
                    {
                        int lastPacketNr = -1;
                        if (received.lastPacketNr.TryGetValue(msg, out lastPacketNr) && lastPacketNr > packetNr)
                        {
                            old = true; // Actually old packet
                        }
                        if (!old) received.lastPacketNr[msg] = packetNr;
                    }
                    if (!old) received.receivedPackets[packetNr] = Time.realtimeSinceStartup;
                }
            }

            // Pass on for processing:
            if (process)
            {
                // Counters cover only packets passed on for processing.
                if (isReliable) nRelReceived++;
                else nUnrelReceived++;
                funcDoProcess(envelope);
            }

            // Send back ack:
            if (isReliable)
            {
                // With virtual connections, we have to inject the ack into the next packet, because we don't know where the sender currently is.
                if (protocol == MessageProtocol.RELIABLE_INJECT)
                {
                    // The queue is created per sender when its first injected ack is due and is
                    // emptied by WriteSyncData.
                    Queue<int> acks = null;
                    if (!acksToInject.TryGetValue(sender, out acks))
                    {
                        acks = new Queue<int>(MAX_ACKS_INJECT);
                        acksToInject[sender] = acks;
                    }
                    acks.Enqueue(packetNr);
                }
                else
                {
                    // Ack layout: one type byte followed by the packet number as a 4-byte
                    // BinaryWriter int, 5 bytes in all.
                    using (MemoryStream ms = new MemoryStream())
                    using (BinaryWriter write = new BinaryWriter(ms))
                    {
                        write.Write(PACKET_ACK);
                        write.Write(packetNr);
                        byte[] ackBytes = ms.ToArray();
                        funcSendBack(ackBytes);
                    }
                }
            }

        }
        else if (packetType == PACKET_ACK)
        {
            // Shorter packets are dropped before ReadInt32 could run past the end.
            if (bytes.Length < 1 + sizeof(int))
            {
                Debug.LogWarning("Got too short ack packet (size " + bytes.Length + ")");
                return;
            }
            int ackPacketNr = -1;
            using (MemoryStream ms = new MemoryStream(bytes))
            using (BinaryReader write = new BinaryReader(ms))
            {
                write.ReadByte();
                ackPacketNr = write.ReadInt32();
            }

            GotAck(ackPacketNr);
        }
        else if (packetType == PACKET_CALL)
        {
            if (bytes.Length < 2)
            {
                Debug.LogWarning("Got too short call packet (size " + bytes.Length + ")");
                return;
            }
            // A call is answered by echoing its one-byte number, so the caller can match the
            // answer to its call.
            byte packetNr = bytes[1];
            byte[] answerBytes = new byte[2];
            answerBytes[0] = PACKET_ANSWER;
            answerBytes[1] = packetNr;
            funcSendBack(answerBytes);
        }
        else if (packetType == PACKET_ANSWER)
        {
            if (bytes.Length < 2)
            {
                Debug.LogWarning("Got too short answer packet (size " + bytes.Length + ")");
                return;
            }
            byte packetNr = bytes[1];

            // Answers are passed to the callback given in the constructor; calls are answered here
            // without using it.
            if (ReceivedCall == null) Debug.LogWarning("Received PACKET_ANSWER but ReceivedCall isn't set");
            else ReceivedCall(packetNr);
        }
        else
        {
            Debug.LogWarning("Got unknown packet (byte 0 " + packetType + ", size " + bytes.Length + ")");
        }
    }

    public void SendCall(byte callNr, EndPoint endpoint, int connectionId)
    {
        byte[] bytes = new byte[2];
        bytes[0] = PACKET_CALL;
        bytes[1] = callNr;
        SendPacket(bytes, endpoint, connectionId);
    }

    private void GotAck(int packetNr)
    {
        // Filters out the -1 padding from injected sync data.
        if (packetNr < 0) return; // Invalid packetNr

        // Removes the first waiting packet with this number; an ack for a packet already removed
        // changes nothing.
        for (int i = 0; i < waitingPacketsLength; i++)
        {
            if (waitingPackets[i] != null && waitingPackets[i].packetNr == packetNr)
            {
                RemoveWaitingPacket(i);
                return;
            }
        }
    }

    public string GetHud()
    {
        int keptWaitingPackets = 0;
        foreach (KeyValuePair<string, ReceivedPacketsOfPeer> entry in receivedPackets)
        {
            if (entry.Value != null) keptWaitingPackets += entry.Value.receivedPackets.Count;
        }
        int acksToInjectLeft = 0;
        foreach (KeyValuePair<string, Queue<int>> entry in acksToInject)
        {
            if (entry.Value != null) acksToInjectLeft += entry.Value.Count;
        }
        float resendDelayAvg = 0;
        for (int i = 0; i < resendDelaysPrev.Length; i++) resendDelayAvg += resendDelaysPrev[i];
        // Divides by all ten slots, so slots not yet filled count as zero.
        resendDelayAvg = resendDelayAvg / resendDelaysPrev.Length;

        return "Waiting packets: " + nWaitingPackets + "\n" +
            "    Unreliable: Sent " + nUnrelSent + ", Received: " + nUnrelReceived + "\n" +
            "    Reliable: Sent " + nRelSent + ", Received: " + nRelReceived +
                ", Resent: #" + nPRelResent + "/x" + nRelResent +
                ", Acks to inject: " + acksToInjectLeft +
                ", Avg resend: " + resendDelayAvg.ToString("0.00") + "\n" +
            "    Duplicates: " + PercString(nDuplicates, nNonDupReceived) + ", Kept:" + keptWaitingPackets + "\n";
    }

    private string PercString(int part, int total)
    {
        // Percentage of part over total with one decimal, e.g. 3 of 200 gives "1.5%".
        return ((part * 1f / total) * 100f).ToString("0.0") + "%";
    }
}
