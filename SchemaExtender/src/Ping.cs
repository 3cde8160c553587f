using System;
using System.Net; 
using System.Net.Sockets;

namespace SchemaExtender
{
	/// <summary>
	/// for detecting listening port
	/// </summary>
	internal class Ping
	{
			private const int SOCKET_ERROR = -1;
			private const int ICMP_ECHO = 8;

			public Ping()
			{
			}
		public bool Feel(string host,int port)
		{
			bool feelit = false;
			
			IPHostEntry hostEntry;
			Socket s;
			IPAddress hostadd = null;

    
			// Dns.GetHostByName returns IPv4 and IPv6 entries alike, so the first IPv4 one is
			// picked to match the InterNetwork socket below.
			// A host that cannot be looked up, or that has no IPv4 address, answers on no port.
			try{
				hostEntry=Dns.GetHostByName(host);
				hostadd=GetIP4Address(hostEntry);
				if(hostadd==null){
					throw (new Exception("Target IP address is null"));
				}
			}
			catch{
				Console.WriteLine("Unknown host {0}",host);
				return feelit;
			}
			IPEndPoint hostep = new IPEndPoint(hostadd,port);
			EndPoint ep=hostep;

			// This is a plain TCP connect test. True means only that something accepted the
			// connection on that port. A refused or unreachable connect ends in the catch as
			// false.
			s=new Socket(AddressFamily.InterNetwork,
				SocketType.Stream, 
				ProtocolType.Tcp);
			try{
				s.Connect(ep);
				Console.WriteLine("Connected to "+host+":"+port);
				feelit = true;
			}
			catch{
				Console.WriteLine("Connected failed to "+host+":"+port);
				feelit = false;
			}
			finally{
				// The socket is closed on both paths, so each call opens exactly one connection
				// and leaves nothing behind.
				s.Close();
				Console.WriteLine("Disconnected.");
			}
			return feelit;
		}
		/// <summary>
		/// This returns the first InterNetwork address in the list, or null when the host has only
		/// IPv6 entries or none.
		/// </summary>
		public static IPAddress GetIP4Address(IPHostEntry IPhe)
		{
			IPAddress ret=null;
			foreach(IPAddress ip in IPhe.AddressList)
			{
				if(ip.AddressFamily.ToString()=="InterNetwork"){
					ret=ip;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// lngPingCount of 0 pings forever. lngPingTimeout is in milliseconds and serves both as
		/// the socket timeout and as the round-trip limit. This returns true if at least one reply
		/// came back.
		/// </summary>
		public  bool PingHost(string strPingHost, int iPingBytes, uint lngPingCount, uint lngPingTimeout)
		{
			bool fRet = false;
			IPHostEntry iphe = null;        //IPHostEntry object
			int intSend = 0;
			int intRecv = 0;
			int PingReturn = 0;
			uint intPingCount = 0;		// Total Pings sent

			// Check if sending infinite pings
			bool fInfinitePing = false;

			// Address to ping
			IPAddress hostadd = null;

			
			// Get DNS host information
			try{
				iphe=Dns.GetHostByName(strPingHost);
				hostadd=GetIP4Address(iphe); 
				if(hostadd==null){
					throw (new Exception("Target IP address is null"));
				}
			}
			catch(Exception e)
			{
				Console.WriteLine("Unkown host {0}",strPingHost);
				return fRet;
			}

			// Here's where it determines the destination IP address
			IPEndPoint ipepHost = new IPEndPoint(hostadd, 0);
                    
			// Create IPEndPoint to capture source IPendPoint
			EndPoint eptRemote   = ipepHost;

			// Get DNS host information
			IPHostEntry iphe2;
			iphe2=Dns.GetHostByName(Dns.GetHostName());
			// Any IPv4 address: the raw socket below is IPv4 whatever this machine lists first.
			IPEndPoint ipepRecvHost = new IPEndPoint(IPAddress.Any,0);

			// Create IPEndPoint to capture source IPendPoint
			EndPoint eptRecvFrom   = ipepRecvHost;

			// Variables relating to building the Ping Packet
			int nPacketSize = 0;

			// Ping Packet
			IcmpPacket PingPacket = new IcmpPacket();
			PingPacket.Type=ICMP_ECHO;   //Icmp types..in this case 8 = echo
			PingPacket.SubCode=0;//this varies with type of msgs, in our case , echo it is 0
			// The checksum field must be zero on the first serialization, because the checksum is
			// computed over the packet with this field cleared.
			PingPacket.CheckSum=ushort.Parse("0");
			PingPacket.Identifier =ushort.Parse("45");  //Can be user to identify session..leave 45
			PingPacket.SequenceNumber=ushort.Parse("0"); //Packet Seq. id only have one..leave as 0
			PingPacket.Data = new Byte[iPingBytes];     //icmppacket data is of type byte;now lets allocate data
			int i;
			//user defined amount of bytes
			for (i = 0; i < iPingBytes;i++)
			{
				PingPacket.Data[i] =(byte)'#';
			}
			// For example, 32 data bytes give a 40-byte packet: type, code, checksum, identifier
			// and sequence make 8 header bytes.
			nPacketSize = iPingBytes + 8;    //The 8 is the size of the icmp header in bytes

			//Now lets load all our values taken and calculated from the 
			//variables and flesh out our packet 
			Byte [] icmp_pkt_buffer = new Byte[nPacketSize];     //create a new byte array equal to the size of the packet
			int Index = 0; //leave as 0
			//Serialize takes our icmppacket and converts it to a byte array
			Index = Serialize(PingPacket,icmp_pkt_buffer,nPacketSize,iPingBytes);
			if (Index == -1)
			{
				Console.WriteLine("Error in Making Packet");
				return fRet;
			}

			//In order to compute the checksum, we have to convert our entire packet into
			//a large ushort and pass the array of ushorts to the checksum method
			Double double_length = Convert.ToDouble(Index);
			// The buffer is split into 16-bit words, rounding up. For example, a 41-byte packet
			// gives 21 words.
			Double dtemp = Math.Ceiling(double_length / 2);

			int cksum_buffer_length = Convert.ToInt32(dtemp);
			//create new c style array (unsafe?) equal to the packet size
			ushort [] cksum_buffer = new ushort[cksum_buffer_length];
			//reset our index to 0
			int icmp_header_buffer_index = 0;

			//we are converting our byte array into a ushort array
			for (i = 0; i < cksum_buffer_length; i ++)
			{
				// An odd trailing byte has no partner, so it becomes a word on its own with that
				// byte as the low value.
				if (icmp_header_buffer_index + 1 < Index)
					cksum_buffer[i] = BitConverter.ToUInt16(icmp_pkt_buffer,icmp_header_buffer_index);
				else
					cksum_buffer[i] = icmp_pkt_buffer[icmp_header_buffer_index];
				icmp_header_buffer_index += 2;
			}
			//call the checksum which returns a ushort
			PingPacket.CheckSum = CheckSum(cksum_buffer);

			//now that we have our true checksum value we serialize again and end up
			// with our ICMP packet
			Byte [] SendBuf = new Byte[nPacketSize];

			// The second pass writes the same bytes except the checksum field, which now holds the
			// computed value.
			Index = Serialize(PingPacket,SendBuf,nPacketSize,iPingBytes);

			if(Index == -1)
			{
				Console.WriteLine("Error in Making Packet");
				return fRet;
			}
			Console.WriteLine("\nPinging {0} [{1}] with {2} bytes of data:\n", strPingHost, ipepHost.Address.ToString(), iPingBytes);
        
			// Check to see if we're count limited
			if (lngPingCount == 0) 
			{
				fInfinitePing = true;
			} 
        
			long PingsSent = 0;
			long PingsReceived = 0;
			long RC = 0;
			int RoundTripTime = 0;
			// Min and max start at the opposite extremes, so the first reply sets both.
			int MinimumTripTime = int.MaxValue;
			int MaximumTripTime = int.MinValue;
			bool bPingSuccess;

			//here's where we send the packet and recieve an answer..
			do
			{
				bPingSuccess = false;
				//a new socket for each packet
				Socket socket = new Socket(AddressFamily.InterNetwork,SocketType.Raw,ProtocolType.Icmp);      //init the raw socket
      
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)lngPingTimeout);  //set the timeout for how long it should listen for a response
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, (int)lngPingTimeout);


				// tempoary buffer to hold the values being returned..we won't use it because we already know we'll be getting back what we sent
				Byte [] ReceiveBuffer = new Byte[65535]; 
                
				// Get the current time in milliseconds
				intSend = System.Environment.TickCount;
                
				// Increment pings sent
				PingsSent = PingsSent + 1;
				//We are now going to send it using the SendTo Method...
				//basically just pass it the Byte array that we built...the byte array, 
				//not the size of it, any flags, and where to send it to...
				try
				{
					// A send failure is only reported. The loop still waits for a reply and counts
					// the ping as sent.
					PingReturn=socket.SendTo(SendBuf, nPacketSize, SocketFlags.None, eptRemote);
				}
				catch(Exception e)
				{
					System.Windows.Forms.MessageBox.Show("SendTo failed "+e.Message);
				}
				if (PingReturn == SOCKET_ERROR) 
				{
					Console.WriteLine("Socket Error cannot Send Packet");
				}

				intRecv = 0;
				//At this point we have sent off the packet and need to set up a loop to catch it when it comes back
				//its a reasonable loop..actually pretty darn quick

				while( bPingSuccess != true) 
				{
					try{
						// Any receive exception, including the receive timeout set above, ends
						// this attempt as a timeout. ReceiveFrom also overwrites eptRecvFrom with
						// the sender's address.
						intRecv=socket.ReceiveFrom(ReceiveBuffer, 65535,SocketFlags.None ,ref eptRecvFrom);
					}
					catch{
						Console.WriteLine("Request timed out. \n");
						bPingSuccess = false;
						break;
					}

					// if no data was recieved then return
					if (intRecv == SOCKET_ERROR) 
					{
						Console.WriteLine("Host not Responding");
						bPingSuccess = false;
						break; 
					}
					else if (intRecv > 0) 
					{            
						//got something

						// Set our success flag
						bPingSuccess = true;

						// Get the current time and subtract the current time from the time the request was sent
						RoundTripTime = System.Environment.TickCount - intSend;

						// If the returned time is greater than our specify timeout value..the we timed out.
						if (RoundTripTime > lngPingTimeout){

							Console.WriteLine("Request timed out.");
							bPingSuccess = false;
							break;
						}
										/*
										 * NOTE:
										 * The above Timeout check really isn't that useful, since its kind of
										 * redundant, at least in the sense that its designed to be done here.
										 * Technically, receivefrom() could actually block for quite some time 
										 * if it needed to.
										 * The code only appears to work fine because receivefrom() actually
										 * is blocking for the amount of time specified in SetSocketOption.
										 */                      
						// A raw socket receives every ICMP message: only the host's echo reply
						// (type 0) to this ping's identifier counts, anything else is passed over.
						int header = (ReceiveBuffer[0] & 0x0F) * 4;
						if (!((IPEndPoint)eptRecvFrom).Address.Equals(hostadd) || ReceiveBuffer[header] != 0
							|| BitConverter.ToUInt16(ReceiveBuffer, header + 4) != PingPacket.Identifier)
						{
							bPingSuccess = false;
							continue;
						}
						if (RoundTripTime < 10) 
						{
							// A raw socket returns the IP header with the ICMP message, so 28
							// bytes (20 IP, 8 ICMP) are subtracted to show only the data size.
							Console.WriteLine("Reply from {0}: bytes: {1} time:<10ms", ipepHost.Address.ToString(), intRecv-28);
						}
						else 
						{
							Console.WriteLine("Reply from {0}: bytes: {1} time: {2}ms", ipepHost.Address.ToString(), intRecv-28, RoundTripTime);
						}
						break;
					}
				}//Whewwwww...past the recieve loop

				// if pinged successfully then print the required data
				if(bPingSuccess == true) 
				{
					// increment our request count
					PingsReceived++;
					// Calculate the total round trip time
					RC = RC + RoundTripTime;

					/*
					 * NOTE: Since the time displayed with the reply is already calculated,
					 * its a little redundant to keep doing start and stop time after every ping
					 * Unless of course we are doing something with it later...
					 */

					// If the time is greater then the current max round trip time then
					// that becomes our Maximum else it still remains the same
					if(RoundTripTime > MaximumTripTime)
						MaximumTripTime = RoundTripTime;
                
					// Else we see if its less then our minimum round trip time and
					// set our minimum to that.
					if(MinimumTripTime > RoundTripTime)
						MinimumTripTime = RoundTripTime;
                
					fRet = true;
				} 
				// increment the count of the number of pings sent
				intPingCount = intPingCount + 1;

				// if we got a good return and we were told to send infinite pings or the
				// ping count is still below the ping count specified by the user then sleep
				// for a second and then ping again
				if((bPingSuccess == true) & (fInfinitePing | intPingCount < lngPingCount))
					System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1000)); 
				try{
					//Shutdown for receiving, retrieving remaining data
					socket.Shutdown(SocketShutdown.Both);
					socket.Close();
				}
				catch (System.Threading.ThreadInterruptedException)
				{
				}

			} // while true loop

			//  this will break the loop only if the count limit i.e. greater than 0

			while(fInfinitePing | intPingCount < lngPingCount); 

			// Display closing statistics
			Console.WriteLine("\nPing statistics for {0}", ipepHost.Address.ToString());
			// This guards the loss percentage against division by zero. For example, 4 sent and 3
			// received shows 25% loss.
			if (PingsSent == 0)
			{
				Console.WriteLine("    Packets: Sent = {0}, Received = {1}, Lost = {2} ({3}% loss),",
					PingsSent, PingsReceived, PingsSent - PingsReceived, 100 * 0);
			}
			else 
			{
				Console.WriteLine("    Packets: Sent = {0}, Received = {1}, Lost = {2} ({3}% loss),",
					PingsSent, 
					PingsReceived, 
					PingsSent - PingsReceived, 
					100 * Convert.ToDouble(PingsSent - PingsReceived) / Convert.ToDouble(PingsSent));
			}
			Console.WriteLine("Approximate round trip times in milli-seconds:");
            
			if (PingsReceived == 0)
			{
				Console.WriteLine("    Minimum = {0}ms, Maximum =  {1}ms, Average =  {2}ms", 0, 0,  0); 
			}
			else 
			{
				Console.WriteLine("    Minimum = {0}ms, Maximum =  {1}ms, Average =  {2}ms", MinimumTripTime, 
					MaximumTripTime,  Convert.ToInt32(RC / PingsReceived));        
			}
			return fRet;

		}

		/* Serialize Function
		 * Takes the struct of the packet and packs it into a buffer in a certain order
		 * Checksum is calculated in another function
		 */
		public static int Serialize(IcmpPacket ThisPacket,Byte [] Buffer, int PacketSize, int PingData)
		{

			int Index =0;

			// Serialize the struct into a byte array
			Byte [] b_type = new Byte[1];
			b_type[0] = ThisPacket.Type;
			Byte [] b_code = new Byte[1];
			b_code[0] = ThisPacket.SubCode;
			// BitConverter uses machine byte order. The checksum words are read back with
			// BitConverter too, and a one's-complement sum gives the same bytes in either order,
			// so the two must stay alike.
			Byte [] b_cksum = BitConverter.GetBytes(ThisPacket.CheckSum);
			Byte [] b_id = BitConverter.GetBytes(ThisPacket.Identifier);
			Byte [] b_seq = BitConverter.GetBytes(ThisPacket.SequenceNumber);
                        
			// Copy values to the buffer
			Array.Copy(b_type,          0, Buffer, Index, b_type.Length);
			Index += b_type.Length;

			Array.Copy(b_code,          0, Buffer, Index, b_code.Length);
			Index += b_code.Length;

			Array.Copy(b_cksum,         0, Buffer, Index, b_cksum.Length);
			Index += b_cksum.Length;

			Array.Copy(b_id,            0, Buffer, Index, b_id.Length);
			Index += b_id.Length;

			Array.Copy(b_seq,           0, Buffer, Index, b_seq.Length);
			Index += b_seq.Length;

			// Copy the user defined data into a packet of the size of ping data
			Array.Copy(ThisPacket.Data, 0, Buffer, Index, PingData);
			Index += PingData;
  
			//Make sure the end of the packet is the right size, then return that value
			if(Index != PacketSize){
				return -1;
			}
                    
			return Index;
		}

		/* CheckSum
		 *  The checksum is the addition of each ICMP packets bytes.  The BufferToChecksum is an 
		 * array of ushorts, therefore its sort of odd to work with the overflow.  In normal C or C++  
		 * significantly overflowing a ushort wont cause fatal errors, but C# is definitely less tolerant.
		 * Its possible to just use the int type instead which won't really fix the issue either 
		 * as it will simply make the number bigger and thus overflow further before the issue is corrected. 
		 */
		public static ushort CheckSum(ushort [] BufferToChecksum)
		{
			int Checksum = 0;
			uint index;
		
			for(index = 0; index < BufferToChecksum.Length; index++) 
			{
				Checksum += Convert.ToInt32(BufferToChecksum[index]); //So we take each ushort ICMP packet and
			}																  //start adding to a sum.
		
			// These lines fold the carries above 16 bits back into the low word. For example,
			// 0x2A001 becomes 0x2 + 0xA001 = 0xA003. The ushort cast then keeps only the low 16
			// bits of the inverted result.
			Checksum = (Checksum >> 16) + (Checksum & 0xffff);
		
			Checksum += (Checksum >> 16);   //Check Sum the checksum hehe

			return (ushort)(~Checksum);     //send back a ushort, but its all inverted
		}
		//This structure defines the ICMP header
		public class IcmpPacket
		{
			public byte Type;
			public byte SubCode;
			public ushort CheckSum;
			public ushort Identifier;
			public ushort SequenceNumber;
			//we can use this with the .Length method and size method of figuring out how big this packet is.
			public byte [] Data;        
		}
	}
}
