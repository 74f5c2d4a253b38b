/*
 * Sends one protocol request to the server by HTTP POST and streams the chunked binary reply back
 * to an IResponseListener. The manager calls process on a network thread, which waits out any
 * retry delay and builds the URL. It then writes a binary header (sometimes with cell and GPS
 * readings) and the request body, checks the HTTP status, and reads chunks, some gzip-compressed,
 * until an end or error chunk arrives. An IncaTimer alarm watches the byte counters and times the
 * request out when no data arrives in a period. Failures are retried by enqueuing a copy, and
 * listener callbacks pass through instance fields and are dispatched by run.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using com.sun.lwuit;
using java.io;
using java.util.zip;

using bambino.common.app;
using bambino.common.util;
using bambino.common.cell;
using bambino.common.thread;
using bambino.common.gps;



namespace bambino.network
{
    /// <summary>
    /// Acts as its own alarm waiter for the timeout watchdog, as the Runnable that delivers
    /// listener callbacks, and as the ITMDoRun target of the cleanup thread that cancel starts.
    /// </summary>
    internal class NetworkRequest: IAlarmWaiter, java.lang.Runnable, ITMDoRun
    {
        /// <summary>
        /// Added to the base priority of every resent copy, so retries go ahead of fresh requests
        /// of the same base priority.
        /// </summary>
        private const int RESEND_PRIORITY_BOOST = 5;
        /// <summary>
        /// Initial capacity of the request buffer and the first chunk size readPacketBytes
        /// allocates before it grows.
        /// </summary>
        private const int BUFFER_SIZE = 0x200;
        private const String USER_AGENT_KEY = "User-Agent";
	    private const String USER_AGENT_VALUE = "Ralriro";
	    private const String PRAGMA_KEY = "Pragma";
	    private const String PRAGMA_VALUE = "no-cache";
	    private const String CACHE_CONTROL_KEY = "Cache-Control";
	    private const String CACHE_CONTROL_VALUE = "no-store";
	    private const String ACCEPT_KEY = "Accept";
	    private const String ACCEPT_VALUE = "application/octet-stream";
	    private const String LENGTH_KEY = "Content-Length";
	    /// <summary>
	    /// Header name for HTTP Basic credentials, set in processRequest and read back by
	    /// getConnectionRequestProperty.
	    /// </summary>
	    internal const String AUTHORIZATION = "Authorization";
	
	    /// <summary>
	    /// First byte of every request header written by writeRequestHeader.
	    /// </summary>
	    private const sbyte NETWORK_HEADER_VERSION = 4;
	
        /// <summary>
        /// Selects which listener method run invokes; the value is stored in m_callBackType just
        /// before notifyCallBack.
        /// </summary>
        private const int CALLBACK_CANCELED = 0;
	    private const int CALLBACK_RESPONSE = 1;
	    private const int CALLBACK_ERROR = 2;
	    private const int CALLBACK_END = 3;

	    /// <summary>
	    /// Element tags written as an int before each UTF value in the cell and GPS block that
	    /// writeCellAndGPSData produces.
	    /// </summary>
	    public const int LAC = 1;
	    public const int CELL_ID = 2;
	    public const int MCC = 3;
	    public const int MNC = 4;
	    public const int HOME_MCC = 5;
	    public const int HOME_MNC = 6;
	    public const int UCID = 7;
	    public const int CELL_SIGNAL_STREGTH = 8;
	    public const int WIFI_MAC = 9;
	    public const int WIFI_SSID = 10;
	    public const int WIFI_SIGNAL_STREGTH = 11;
	    public const int GPS_LATITUDE = 12;
	    public const int GPS_LONGITUDE = 13;
	    public const int GPS_VELOCITY = 14;
	    public const int GPS_HEADING = 15;
	    public const int GPS_POS_ACCURACY = 16;
	    public const int GPS_HDOP = 17;
	
	    /// <summary>
	    /// Retries up to this count start at once; later retries in process wait m_retryNumber
	    /// times m_delayFactor milliseconds, capped at m_maxDelayTime.
	    /// </summary>
	    public int m_maxRetriesWithoutDelay;
	    public int m_delayFactor = 3000;
	    public int m_maxDelayTime = 30000;
	
	    /// <summary>
	    /// Used as the base URL when the request carries no URL of its own.
	    /// </summary>
	    internal static String m_serverURL;
	    internal static bool m_collectCellData = false;
	    /// <summary>
	    /// Minimum milliseconds between two requests that carry cell data; -1 turns the cell block
	    /// off. It is static, so one throttle is shared by all requests.
	    /// </summary>
	    internal static int m_cellDataCollectionInterval = -1;
	    internal static long m_prevCellDataSentTime = -1;
	
	    private ByteArrayOutputStream m_baos;
	    private DataOutputStream m_dos;
	    internal Request m_request;
	    internal IResponseListener m_responseListener;
	    /// <summary>
	    /// Count of response chunks already delivered, sent in the header and carried into resent
	    /// copies.
	    /// </summary>
	    internal int m_offset;
	    private int m_retryNumber;
	    /// <summary>
	    /// Time of the first recoverable failure of a non-blocking request, or -1; it limits how
	    /// long retries go on.
	    /// </summary>
	    private long m_retryStartTime = -1;
	    internal  bool m_canceled; 
	    internal bool m_canceledByUser;
        internal bool m_hasEnded;
	    private bool m_resend;
	    /// <summary>
	    /// Becomes true once the server has returned an HTTP status, and is sent in the header of
	    /// later copies.
	    /// </summary>
	    private bool m_receivedByServer;
	    internal IHttpConnection m_connection;
	    private DataOutputStream m_out;
	    internal DataInputStream m_in;
	    private IncaAlarm m_alarm;
	    /// <summary>
	    /// The watchdog compares m_bytesReadCurrent with this value on each alarm to see whether
	    /// data is still arriving.
	    /// </summary>
	    private int m_bytesReadLast;
	    internal int m_bytesReadCurrent;
	    internal int m_basePriority;
	    internal int m_priority;
        /// <summary>
        /// The callback state (type, response and error fields) is handed from the network thread
        /// to run through these fields, which run clears once it is done.
        /// </summary>
        internal int m_callBackType;	
        internal sbyte m_responseType;
	    internal sbyte[] m_responseData;
	    internal sbyte m_errorCode;
	    internal String m_errorMsg;
	
	    internal IAppServices m_services;
	
	    /// <summary>
	    /// The 64-character Base64 alphabet used by Base64Encode, filled in by the static
	    /// constructor.
	    /// </summary>
	    private static char[] s_mapping;
	
	    private readonly String[] CALLBACK_TYPE_STR = new String[]{"requestCancelled()", "responseReceived()" , "errorReceived", "endOfResponse()"};

        static NetworkRequest()
        {
            // Fills the table in standard Base64 order: A–Z take indices 0–25, a–z 26–51, 0–9
            // 52–61, then '+' is 62 and '/' is 63.
            s_mapping = new char[0x40];
            int i = 0;

            for (char c = 'A'; c <= 'Z'; ++c)
            {
                s_mapping[i++] = c;
            }
            
            for (char c = 'a'; c <= 'z'; ++c)
            {
                s_mapping[i++] = c;
            }
            
            for (char c = '0'; c <= '9'; ++c)
            {
                s_mapping[i++] = c;
            }
            s_mapping[i++] = '+';
            s_mapping[i++] = '/';
        }

        internal NetworkRequest(IAppServices appServices, Request request, IResponseListener responseListener, int priority)
	    {
		    m_request = request;
		    m_responseListener = responseListener;
		    m_basePriority = priority;
		    m_priority = priority;
		    m_services = appServices;
		    // Each request owns a reusable buffer into which the header and body are serialized
		    // before sending.
		    m_baos = new ByteArrayOutputStream(BUFFER_SIZE);
		    m_dos = new DataOutputStream(m_baos);
	    }
	
	    /// <summary>
	    /// Builds the retry copy. It keeps the offset, retry count, retry start time,
	    /// server-receipt flag and priorities. Cancel state, connection, streams, alarm and
	    /// callback fields start fresh, and the delay settings return to their field initializers.
	    /// </summary>
	    public NetworkRequest(NetworkRequest other)
	    {
		    m_request = other.m_request;
		    m_responseListener = other.m_responseListener;
		    m_offset = other.m_offset;
		    m_retryNumber = other.m_retryNumber;
		    m_receivedByServer = other.m_receivedByServer;
		    m_basePriority = other.m_basePriority;
		    m_priority = other.m_priority;
		    m_retryStartTime = other.m_retryStartTime;
        	
		    m_hasEnded = false;
		    m_services = other.m_services;
		    m_baos = new ByteArrayOutputStream(BUFFER_SIZE);
		    m_dos = new DataOutputStream(m_baos);
	    }
	
	    private void notifyCallBack(java.lang.Runnable runnable)
	    {
		    // Runs the callback on the EDT and blocks until it is done only when the manager
		    // serializes callbacks, the caller is not the EDT, and the request asks for EDT
		    // delivery. Both paths are synchronous, so the callback fields are read before the
		    // next callback overwrites them.
		    if (NetworkManager.getInstance().m_shouldSerializeCallBacks)
		    {
			    if(!Display.getInstance().isEdt())
			    {
				    if(m_request.m_runNetworkRequestFromEDT == true)
				    {
					    Display.getInstance().callSeriallyAndWait(runnable);
					    return;
				    }
			    }
		    }
		    // If we got here - > then the Network Manager sync EDT is turned off 
		    // OR this thread is  the EDT already
		    // OR this NetworkRequest isn't marked to run from the EDT
		    runnable.run();
	    }
	

	    /// <summary>
	    /// Marks the request canceled from any thread. resumeLater sets m_resend so process
	    /// enqueues a copy once it reaches its canceled branch, and byUser makes run drop every
	    /// callback except the cancellation itself.
	    /// </summary>
	    public virtual void cancel(bool resumeLater, bool byUser)
	    {
		    if(resumeLater)
		    {
			    m_resend = true;
		    }
		    m_canceledByUser = byUser;
		    m_canceled = true;
        	
		    // Wakes process if it is sleeping through a retry delay, so a canceled request does
		    // not wait out the full delay.
		    lock(this)
		    {
			    Monitor.Pulse(this);
		    }
        	
		    // Schedule a clean-up
		    java.lang.Runnable runnable = new TMRunnable(CALLBACK_CANCELED, this, null);
		    // Cleanup runs on its own thread and reaches cleanUp through doRun. If closing the
		    // streams makes a pending read throw IOException, process sees m_canceled and reports
		    // a cancellation instead of a network error.
		    java.lang.Thread thread = new java.lang.Thread(runnable, "NetworkRequest.cleanup");

            thread.start();
	    }

        public virtual void doRun(int id, Object refData)
        {
            switch (id)
            {
                case CALLBACK_CANCELED:
                    cleanUp();
                    break;
            }
        }

	    /// <summary>
	    /// Keeps the current boost over the base priority. For example, with base 10 and priority
	    /// 15 after a resend, setPriority(20) gives base 20 and priority 25.
	    /// </summary>
	    public virtual void setPriority(int priority)
	    {
		    int diff = m_priority - m_basePriority;
		    m_basePriority = priority;
		    m_priority = priority + diff;
	    }
	
        // run on network thread
	    public virtual void process()
	    {
		    // The alarm period comes from the request type; the finally block's cleanUp cancels
		    // the alarm on every exit path.
		    int timeout = NetworkManager.USER_BLOCK_TIMEOUT;
		    sbyte requestType = m_request.getType();
		    // Route and manual route requests get the longer route timeout.
		    if(requestType == Protocol.REQUEST_ROUTE || requestType == Protocol.REQUEST_MANUAL_ROUTE)
		    {
			    timeout = NetworkManager.ROUTE_BLOCK_TIMEOUT;
		    }
        	
		    m_alarm = IncaTimer.setAlarm(null, this, timeout);

		    try
		    {
                // Without direct TCP/IP a URL suffix is required. An empty one raises
                // IllegalNetworkConfiguration, which is reported as a network error and never
                // retried.
                if (!NetworkManager.m_support_direct_tcpip)
                {
                    if (NetworkManager.m_urlSuffix == null || NetworkManager.m_urlSuffix.Trim().Length == 0)
                    {
                        throw new IllegalNetworkConfiguration("Invalid Empty Network Configuration");
                    }
                }        	

			    if(m_retryNumber > m_maxRetriesWithoutDelay)
			    {
				    // With the default factor and cap, retry 2 waits 6000 ms and retry 11 waits
				    // 30000 ms rather than 33000. Since m_maxRetriesWithoutDelay starts at 0, the
				    // first retry already waits.
				    int delay = System.Math.Min(m_retryNumber * m_delayFactor, m_maxDelayTime);
				    if(delay > 0)
				    {
					    lock (this)
                        {
                            Monitor.Wait(this, delay);
                        }
				    }
			    }

			    if (!m_canceled)
			    {
                    // The URL is the base URL, then "/?sid=" with the manager's server code, then
                    // the global suffix.
                    String url = (m_request.m_URL != null) ? m_request.m_URL : m_serverURL;
					
				    StringBuilder sb = new StringBuilder(url);
				    sb.Append("/?sid=");
				    sb.Append(NetworkManager.s_instance.m_serverCode);

                    bool wifiConnected = m_services.isWiFiConnected();
                    bool usingWifi = m_services.isUsingWiFi();

                    // Switches the app onto Wi-Fi when it is preferred and connected. It switches
                    // off Wi-Fi use when Wi-Fi is not preferred or has dropped.
                    if (Params.USE_WIFI_WHEN_AVAILABLE && wifiConnected && !usingWifi)
                    {
                        m_services.startUsingWiFi();
                    }
                    else if (!Params.USE_WIFI_WHEN_AVAILABLE || !wifiConnected)
                    {
                        if (usingWifi)
                        {
                            m_services.stopUsingWiFi();
                        }
                    }                        	
    				
				    sb.Append(NetworkManager.m_urlSuffix);

                    // Fake requests never open a connection; the request object produces the
                    // response chunks itself.
                    if (m_request.m_fake)
				    {
					    processFakeRequest();
				    }
				    else
				    {
					    m_connection = m_services.getHttpConnection(sb.ToString(), 2, true);

					    if (!m_canceled)
					    {
						    processRequest(sb.ToString());					
					    }

					    // processRequest sets m_hasEnded on any non-200 status, which skips
					    // reading the body.
					    if(!m_canceled && !m_hasEnded)
					    {
						    processResponse();
					    }
				    }
			    }

			    // A cancellation found here, such as a request whose data was invalidated, is
			    // reported to the listener. The request is re-queued without counting as a retry
			    // when a cancel asked to resume later.
			    if(m_canceled)
			    {
				    onCancelled();
				    if(m_resend)
				    {
					    resendRequest(false);
				    }
			    }
		    }
		    catch (IllegalNetworkConfiguration ex)
		    {
			    String message = ex.GetType().Name + ":" + ex.Message;
			    onError(Protocol.ERROR_NETWORK, message);
		    }
		    catch (IOException ex)
		    {
			    // An I/O failure caused by cancel closing the streams is a cancellation; any other
			    // I/O failure goes through the retry policy.
			    if(m_canceled)
			    {
				    onCancelled();
				    if(m_resend)
				    {
					    resendRequest(false);
				    }
			    }
			    else
			    {
				    String message = ex.GetType().Name + ":" + ex.Message;
				    handleRecoverableError(Protocol.ERROR_NETWORK, message);
			    }
		    }
		    catch (UnauthorizedAccessException ex)
		    {
			    if(!m_canceled)
			    {

                    String msg = "NetworkRequest.process() exception: ";
                    String exceptionMesg = ex.Message;

                    // Falls back to ToString when the exception has no message, so the reported
                    // text is never just the prefix.
                    if (exceptionMesg == null || exceptionMesg.Length == 0)
                    {
                        exceptionMesg = ex.ToString();
                    }
                    if (exceptionMesg != null && exceptionMesg.Length != 0)
                    {
                        msg += ": " + exceptionMesg;
                    }

				    onError(Protocol.ERROR_SECURITY_SETTINGS, msg);
			    }
		    }	
		    catch (Exception ex)
		    {
			    if(!m_canceled)
			    {
                    String msg = "NetworkRequest.process() exception: ";
                    String exceptionMesg = ex.Message;

                    if (exceptionMesg == null || exceptionMesg.Length == 0)
                    {
                        exceptionMesg = ex.ToString();
                    }
                    if (exceptionMesg != null && exceptionMesg.Length != 0)
                    {
                        msg += ": " + exceptionMesg;
                    }

				    onError(Protocol.ERROR_UNEXPECTED, msg);
			    }
		    }
	    	finally
	    	{
	    		cleanUp();
	    	}
	    }
	
        
	    /// <summary>
	    /// Each resend is a new object queued in the manager. Retries caused by errors increment
	    /// the count that drives delays and the blocking-retry limit, while resends after a cancel
	    /// do not.
	    /// </summary>
	    private void resendRequest(bool incrementRetryCount)
        {
            if (incrementRetryCount)
            {
                m_retryNumber++;
            }

            m_priority = m_basePriority + RESEND_PRIORITY_BOOST;
		    NetworkManager.s_instance.enqueue(new NetworkRequest(this));
	    }
	
	    private void processRequest(String url)
	    {
		    // Header and body go into the shared buffer first, because the Content-Length header
		    // needs the full size before the output stream is opened.
		    writeRequestHeader(m_dos);

		    // Write request. Returns false in case the data is invalidated
		    bool status = m_request.writeBytes(m_dos);
        	
		    // If we lost the data -> don't send this request
		    if(!status)
		    {
			    // Marking the request canceled sends process into its cancel branch, so the
			    // listener is told and nothing is posted.
			    m_canceled = true;
			    return;
		    }
        	
		    m_dos.flush();
		    sbyte[] buf = m_baos.toByteArray();
		    // Resetting lets the same buffer be reused by later serializations of this object.
		    m_baos.reset();
        	
		    int status_res = 0;
		    m_connection.setRequestMethod("POST");
		    m_connection.setRequestHeader(LENGTH_KEY, System.Convert.ToString(buf.Length));
		    m_connection.setRequestHeader(USER_AGENT_KEY, USER_AGENT_VALUE);
		    m_connection.setRequestHeader(PRAGMA_KEY, PRAGMA_VALUE);
		    m_connection.setRequestHeader(CACHE_CONTROL_KEY, CACHE_CONTROL_VALUE);
		    m_connection.setRequestHeader(ACCEPT_KEY, ACCEPT_VALUE);

		    // Credentials are sent as "user:pass" Base64-encoded in a Basic Authorization header,
		    // while the manager's send flag is set.
		    if(NetworkManager.s_sendAuthHeader == true) {
			    
				 StringBuilder authBuffTemp = new StringBuilder(128);
				 authBuffTemp.Append(NetworkManager.s_authUser);
				 authBuffTemp.Append(":");
				 authBuffTemp.Append(NetworkManager.s_authPass);
				 String user_pass_basic_temp = authBuffTemp.ToString();
				 String encoded_user_pass_temp = new String(Base64Encode(Utilities.GetBytes(user_pass_basic_temp)));
				 String authKeyTemp = "Basic " + encoded_user_pass_temp;
				 m_connection.setRequestHeader(AUTHORIZATION, authKeyTemp);
		   }

		    m_out = new DataOutputStream(m_connection.openOutputStream());
		    m_out.write(buf);
		    m_out.close();
			m_out = null;
			buf = null;

		    // Reading the status code blocks until the server answers; the input stream is opened
		    // for every status, error statuses included.
		    status_res = m_connection.getResponseCode();		    

		    bool found_status = false;
		    m_in = new DataInputStream(m_connection.openInputStream());
		    while (!found_status) {
			    switch (status_res) {
			    case 200:
			    {

				    // After a success the header stops being sent, unless an earlier 401 marked
				    // authentication as required for good.
				    if (!NetworkManager.s_isAuthNeeded) {
					    NetworkManager.s_sendAuthHeader = false;
				    }
				
				    found_status = true;
			    }
			    break;

			    // server response (401/407=authentication needed/proxy authentication needed)
			    case 401:
			    case 407:
			    {

				    // Only 401 marks authentication as needed; both 401 and 407 end this request
				    // and pass it to the manager's authentication handling.
				    if (status_res == 401) {
					    NetworkManager.s_isAuthNeeded = true;
				    }

				    found_status = true;
				    m_hasEnded = true;

				    NetworkManager.s_instance.handleAuthentication(this);
			    }
			    break;
	
			    // server response (406=not acceptable)
			    case 406:
			    {
				    found_status = true;
				    m_hasEnded = true;

				    // 406 is reported directly without retry, while any other non-200 status goes
				    // through the recoverable retry policy.
				    onError(Protocol.ERROR_HTTP, "HTTP error 406");
			    }
			    break;
			
			    default:
			    {
				    found_status = true;
				    m_hasEnded = true;
				
				    handleRecoverableError(Protocol.ERROR_HTTP, "HTTP error " + status_res);
			    }
			    break;
			    }

			
		    }

		    // Reached after any status, so copies made by a later resend tell the server it
		    // already got this request.
		    m_receivedByServer = true;
	    }

	    private void writeRequestHeader(DataOutputStream dos)
	    {
		    // Header layout, in order: version byte, session id int, request type byte, chunk
		    // offset int, received flag, request version byte, and a constant true flag. The cell
		    // block or a single 0 byte follows.
		    dos.writeByte(NETWORK_HEADER_VERSION);
		    dos.writeInt(NetworkManager.s_sessionID);
		    dos.writeByte(m_request.getType());
		    dos.writeInt(m_offset);
		    dos.writeBoolean(m_receivedByServer);
		    dos.writeByte(m_request.getVersion());
		
		    dos.writeBoolean(true);
		    long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
		    // Cell data goes out only when collection is on and the interval has passed since the
		    // last send by any request. For example, with an interval of 60000, a send 60001 ms
		    // after the previous one qualifies.
		    if(m_collectCellData && m_cellDataCollectionInterval >= 0 && (now - m_prevCellDataSentTime > m_cellDataCollectionInterval))
		    {
			    m_prevCellDataSentTime = now;
			    // Compress info into bytearray
			    CellData cellData = m_services.getCellData();
			    GPSPacket gpsPkt = null;
			    if(cellData != null && cellData.m_isValid)
			    {			
				    // Is the data valid ?
				    gpsPkt = m_services.getGPSPacket();
				    // Cell data counts as valid only with a GPS packet whose source is 0, so
				    // writeCellAndGPSData always gets a non-null packet when it writes cell
				    // fields.
				    if(gpsPkt == null || gpsPkt.m_source != 0)
				    {
					    cellData.m_isValid = false;
				    }			    	
			    }
	        	writeCellAndGPSData(dos, cellData, gpsPkt);
		    }
		    else
		    {
			    dos.writeByte(0);
		    }
	    }
	    	
	    /// <summary>
	    /// Writes a count byte, then one int tag and one UTF string per element; a 0 count byte
	    /// means no data. Invalid cell fields are set to null on the passed object so that the
	    /// write pass can skip them by checking for null.
	    /// </summary>
	    public virtual void writeCellAndGPSData(DataOutputStream dos, CellData cellData, GPSPacket gpsPkt)
	    {
		    if(cellData == null || !cellData.m_isValid)
		    {
			    dos.writeByte(0);
			    return;
		    }
		
		    // Calculate number of elements
		    sbyte elements = 0;		
		    if(cellData.isValid(cellData.m_lac)){elements++;} else {cellData.m_lac = null;}
		    if(cellData.isValid(cellData.m_cellId)){elements++;} else {cellData.m_cellId = null;}
		    if(cellData.isValid(cellData.m_mcc)){elements++;} else {cellData.m_mcc = null;}
		    if(cellData.isValid(cellData.m_mnc)){elements++;} else {cellData.m_mnc = null;}
		    if(cellData.isValid(cellData.m_homeMcc)){elements++;} else {cellData.m_homeMcc = null;}
		    if(cellData.isValid(cellData.m_homeMnc)){elements++;} else {cellData.m_homeMnc = null;}
		    if(cellData.isValid(cellData.m_ucid)){elements++;} else {cellData.m_ucid = null;}
		    if(cellData.isValid(cellData.m_cellSignalStrength)){elements++;} else {cellData.m_cellSignalStrength = null;}
		    if(cellData.isValid(cellData.m_wifiMAC)){elements++;} else {cellData.m_wifiMAC = null;}
		    if(cellData.isValid(cellData.m_wifiSSID)){elements++;} else {cellData.m_wifiSSID = null;}
		    if(cellData.isValid(cellData.m_wifiSignalStrength)){elements++;} else {cellData.m_wifiSignalStrength = null;}
		
		    if(elements == 0) // Nothing is known -> don't send cell info
		    {
			    dos.writeByte(0);
			    return;
		    }			
		
		    // Add GPS elements
		    elements += 2; // Always add LAT and LON because GPS packet is not null 
		    if(gpsPkt.m_velocity > -1) { elements++; }
		    if(gpsPkt.m_heading > -1) { elements++; }
		    if(gpsPkt.m_HDOP > -1) { elements++; }
		    if(gpsPkt.m_posAccuracy > -1) { elements++; }
		
		    // The count is written as a byte before the elements, so it must agree with the writes
		    // below, which repeat the same conditions in the same order.
		    dos.writeByte(elements);
		    if(cellData.m_lac != null){dos.writeInt(LAC);dos.writeUTF(cellData.m_lac);}
		    if(cellData.m_cellId != null){dos.writeInt(CELL_ID);dos.writeUTF(cellData.m_cellId);}
		    if(cellData.m_mcc != null){dos.writeInt(MCC);dos.writeUTF(cellData.m_mcc);}
		    if(cellData.m_mnc != null){dos.writeInt(MNC);dos.writeUTF(cellData.m_mnc);}
		    if(cellData.m_homeMcc != null){dos.writeInt(HOME_MCC);dos.writeUTF(cellData.m_homeMcc);}
		    if(cellData.m_homeMnc != null){dos.writeInt(HOME_MNC);dos.writeUTF(cellData.m_homeMnc);}
		    if(cellData.m_ucid != null){dos.writeInt(UCID);dos.writeUTF(cellData.m_ucid);}
		    if(cellData.m_cellSignalStrength != null){dos.writeInt(CELL_SIGNAL_STREGTH);dos.writeUTF(cellData.m_cellSignalStrength);}
		    if(cellData.m_wifiMAC != null){dos.writeInt(WIFI_MAC);dos.writeUTF(cellData.m_wifiMAC);}
		    if(cellData.m_wifiSSID != null){dos.writeInt(WIFI_SSID);dos.writeUTF(cellData.m_wifiSSID);}
		    if(cellData.m_wifiSignalStrength != null){dos.writeInt(WIFI_SIGNAL_STREGTH);dos.writeUTF(cellData.m_wifiSignalStrength);}		    
		    dos.writeInt(GPS_LATITUDE);dos.writeUTF(Utilities.Int2String(gpsPkt.m_lat));
		    dos.writeInt(GPS_LONGITUDE);dos.writeUTF(Utilities.Int2String(gpsPkt.m_lon));
		    if(gpsPkt.m_velocity > -1) {dos.writeInt(GPS_VELOCITY);dos.writeUTF(Utilities.Int2String(gpsPkt.m_velocity));}
		    if(gpsPkt.m_heading > -1) {dos.writeInt(GPS_HEADING);dos.writeUTF(Utilities.Int2String(gpsPkt.m_heading));}
		    if(gpsPkt.m_HDOP > -1) {dos.writeInt(GPS_HDOP);dos.writeUTF(Utilities.Int2String(gpsPkt.m_HDOP));}
		    if(gpsPkt.m_posAccuracy > -1) {dos.writeInt(GPS_POS_ACCURACY);dos.writeUTF(Utilities.Int2String(gpsPkt.m_posAccuracy));}
	    }
	    	    
	    private void processResponse()
	    {
		    // This implementation works only with NET_HEADER_VERSION = 0
		    sbyte version = readByte(m_in);
		    if(version != 0) 
		    {
			    throw new System.Exception("The response version " + version + " is not supported");
		    }
		
		    // response header
		    int sessionId = readInt(m_in);
		    // Only login requests adopt the session id the server returns.
		    if(m_request.getType() == Protocol.REQUEST_LOGIN)
		    {
			    NetworkManager.s_sessionID = sessionId;
		    }

		    sbyte PacketCompressed = 0;
		    DataInputStream din = m_in;
        	
		    // response loop
		    while(!m_canceled) 
		    {
			    // read Response is Compressed
			    PacketCompressed = readByte(m_in);
		        // Flag 1 means the chunk is wrapped: uncompressed length, compressed length, then
		        // a gzip block whose inflated form holds the type, length and data. Any other flag
		        // means those fields follow directly on the connection stream.
		        if (PacketCompressed == 1) { //compressed flag 

                    //get the uncompressed and compressed lengths.
                    int unCompressedLength = readInt(m_in);
                    //the compressed length is the size of the gzip block that follows
                    int compressedLength = readInt(m_in);

                    //get the entire compressed packet
                    sbyte[] compressedPacket = readPacketBytes(m_in, compressedLength);
                    //decompress and set the inflated byte[] as the packet                
                    din = new DataInputStream(new GZIPInputStream(new ByteArrayInputStream(compressedPacket)));
                } else 
                    din = m_in;
		        
                //Continue processing the packets normally as before
                sbyte[] data = null;
        	    
                // read type
                sbyte type = readByte(din);

                // read length
                int length = readInt(din);
					
                // read data
                data = readPacketBytes(din, length);

                // Cancellation is checked only between chunks, after a whole chunk has been read.
                if (m_canceled)
                    return;

                if (type == Protocol.ID_CHUNK_TYPE_EOT)
                {

                    // close connection
                    cleanUp();
                    m_hasEnded = true;
                    onEndOfResponse();
                    return;
                }
                else if(type == Protocol.ID_CHUNK_TYPE_ERROR)
                {
                    // Error chunks carry an error code byte followed by a UTF message.
                    DataInputStream err_stream = new DataInputStream(new ByteArrayInputStream(data));
                    sbyte errorCode = err_stream.readByte();
                    String errorMsg = err_stream.readUTF();
                    onError(errorCode, errorMsg);
                    return;
                }
                else if(type == 100)
                {
                    onError(Protocol.ERR_GENERAL_UNKNOWN, "chunk 100"); // 100 method is not available
                    return;
                }
                else 
                {
                    // Each delivered chunk advances the offset and resets the retry count and
                    // window, so a later failure starts the retry policy over.
                    onResponse(type, data);
                    m_offset++;
                    m_retryNumber = 0; // Successfull response was received
                    m_retryStartTime = -1;
                }
		    }
	    }
	    
	    /// <summary>
	    /// Can run twice, once from cancel's cleanup thread and once from process's finally block;
	    /// each resource is nulled after closing, and close errors are ignored.
	    /// </summary>
	    private void cleanUp()
	    {
		    if(m_alarm != null)
		    {
			    IncaTimer.cancelAlarm(m_alarm);
			    m_alarm = null;
		    }
		
		    if(m_out != null)
		    {
			    try
			    {
				    m_out.close();
			    }
			    catch(Exception e){}
			    m_out = null;			
		    }
		
		    if(m_in != null)
		    {
			    try
			    {
				    m_in.close();
			    }
			    catch(Exception e){}
			    m_in = null;			
		    }
		
		    if(m_connection != null)
		    {
			    try
			    {
				    m_connection.close();
			    }
			    catch(Exception e){}
			    m_connection = null;
		    }
	    }
	
	    /// <summary>
	    /// Each writeFakeResponse call must write at least one byte: the first byte becomes the
	    /// chunk type and the rest its data. Chunks are delivered until the request reports no
	    /// more, then the end callback runs.
	    /// </summary>
	    private void processFakeRequest()
	    {
		    ByteArrayOutputStream baos = new ByteArrayOutputStream();
		    DataOutputStream dos = new DataOutputStream(baos); 
		    bool more;
		    do
		    {
			    more = m_request.writeFakeResponse(dos);
			    sbyte[] data = baos.toByteArray();	
			    baos.reset();
			
			    sbyte type = data[0];
			    sbyte[] response = new sbyte[data.Length - 1];
			    Array.Copy(data, 1, response, 0, data.Length-1);
			    data = null;
        		
			    onResponse(type, response);
		    } while(more);
		
		    onEndOfResponse();
	    }
	
	    /// <summary>
	    /// Fills the whole array or throws at end of stream. A read that returns 0 waits 100 ms
	    /// before trying again, and every byte counts toward the watchdog.
	    /// </summary>
	    private void readFully(DataInputStream dis, sbyte[] bytes)
	    {
		    int toRead = bytes.Length;
		    int read = 0;
		    while(read < toRead)
		    {
			    int justRead = dis.read(bytes, read, toRead-read);
			    if(justRead == -1)
			    {
				    throw new IOException("NetworkRequest::readFully - unexpected end of stream.");
			    }
			    if(justRead == 0)
			    {
				    try { Thread.Sleep(100); } catch (ThreadAbortException ex) {}
			    }
			    read += justRead;
			    m_bytesReadCurrent += justRead;
		    }
	    }
        
	    /// <summary>
	    /// Grows the buffer by doubling from at most BUFFER_SIZE up to the declared length. For
	    /// length 1500 the sizes go 512, 1024, 1500, and length 0 returns an empty array without
	    /// reading.
	    /// </summary>
	    private sbyte[] readPacketBytes(DataInputStream dis, int length)
	    {
		    if(length < 0)
		    {
			    throw new System.Exception("Invalid packet length " + length);
		    }
		    sbyte[] result = new sbyte[System.Math.Min(length, BUFFER_SIZE)];
		    int read = 0;
		    while(read < length)
		    {
			    if(read == result.Length)
			    {
				    sbyte[] grown = new sbyte[(int)System.Math.Min(length, (long)result.Length * 2)];
				    Array.Copy(result, grown, read);
				    result = grown;
			    }
			    int justRead = dis.read(result, read, result.Length - read);
			    if(justRead == -1)
			    {
				    throw new IOException("NetworkRequest::readPacketBytes - unexpected end of stream.");
			    }
			    if(justRead == 0)
			    {
				    try { Thread.Sleep(100); } catch (ThreadAbortException ex) {}
			    }
			    read += justRead;
			    m_bytesReadCurrent += justRead;
		    }
		    return result;
	    }

	    /// <summary>
	    /// Byte and int reads also add to the counter, so header fields count as progress for the
	    /// watchdog.
	    /// </summary>
	    private sbyte readByte(DataInputStream dis)
	    {
		    sbyte result = dis.readByte();
		    m_bytesReadCurrent++;
		    return result;
	    }
	
	    private int readInt(DataInputStream dis)
	    {
		    int result = dis.readInt();
		    m_bytesReadCurrent += 4;
		    return result;
	    }
	
	    /// <summary>
	    /// Returns true to keep the alarm running while bytes keep arriving. With no new bytes
	    /// since the last alarm, it cancels the request without resend and reports a timeout error.
	    /// </summary>
	    public virtual bool doAlarm(int alarmID)
	    {
		    bool result = true;
        	
		    // Request has finished its mission -> timer finished -> do not restart the timer
		    if (m_hasEnded || m_canceled)
		    {
			    result = false;
		    }
		    else if(m_bytesReadCurrent > m_bytesReadLast) // Bytes are coming in -> reschedule timer
		    {
			    m_bytesReadLast = m_bytesReadCurrent;
			
			    // Background requests have their alarm period reset to the manager's timeout.
			    if(m_basePriority <= NetworkManager.PR_BACKGROUND)
			    {
				   m_alarm.m_millis = NetworkManager.s_instance.m_timeOut;
			    }
		    }
		    else
		    {
			    result = false;
				
			    cancel(false, false);
			
			    onError(Protocol.ERROR_TIMEOUT, "Timeout");
		    }

		    return result;
	    }
	
	    public virtual void onCancelled()
	    {
		    if(m_responseListener != null)
		    {
			    m_callBackType = CALLBACK_CANCELED;
                notifyCallBack(this);
		    }
	    }
	    
	    public virtual void onResponse(sbyte type, sbyte[] data)
	    {
		    NetworkManager.m_cumulativeDataSize += data.Length;
		
		    if(m_responseListener != null)
		    {
			    m_callBackType = CALLBACK_RESPONSE;
			    m_responseType = type;
			    m_responseData = data;
                notifyCallBack(this);
		    }
	    }
	    
	    public virtual void onEndOfResponse()
	    {
		    if(m_responseListener != null)
		    {
			    m_callBackType = CALLBACK_END;
                notifyCallBack(this);
		    }
	    }
	    
	    public virtual void onError(sbyte code, String msg)
	    {
		    // An expired session re-queues the request after a session refresh instead of reporting
		    // an error to the listener.
		    if(Protocol.ERR_GENERAL_SESSION_EXPIRED == code)
		    {
			    cancel(true, false);
			    NetworkManager.s_instance.handleSessionExpired(m_request, m_basePriority, m_responseListener);
		    }
		    else
		    {
			    if(m_responseListener != null)
			    {
				    m_callBackType = CALLBACK_ERROR;
				    m_errorCode = code;
				    m_errorMsg = msg;
                    notifyCallBack(this);
			    }
		    }
	    }

        /// <summary>
        /// With m_maxBlockingRetries of 3, a blocking request is resent at retry counts 0, 1 and 2
        /// and fails at 3. A non-blocking request is resent until m_timeOut milliseconds have
        /// passed since its first failure; the start time travels with each copy.
        /// </summary>
        private void handleRecoverableError(sbyte code, String msg)
        {
            // PR_USER_BLOCKING or more is treated as blocking and retried a fixed number of times.
            // Lower priorities retry until m_timeOut milliseconds have passed since the first
            // failure.
            if (m_basePriority >= NetworkManager.PR_USER_BLOCKING)
            {
                // This is blocking request -> retry N times and bail
                if (m_retryNumber == NetworkManager.s_instance.m_maxBlockingRetries)
                {
                    onError(code, msg);
                }
                else
                {
                    resendRequest(true);
                }
            }
            else // Non blocking requests
            {
                long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                if (m_retryStartTime < 0) // First try
                {
                    m_retryStartTime = now;
                }

                long duration = now - m_retryStartTime;
                if (duration > NetworkManager.s_instance.m_timeOut) // longer than timeOut - don't retry
                {
                    onError(code, msg);
                }
                else
                {
                    resendRequest(true);
                }
            }
        }
	    
	    /// <summary>
	    /// Standard padded Base64. Five input bytes give outCount 7 and paddedCount 8, so six data
	    /// characters plus one '=' are written; missing bytes are taken as 0.
	    /// </summary>
	    private static char[] Base64Encode(sbyte[] @in)
	    {
		    int byteCount = @in.Length;
		    int outCount = (byteCount * 4 + 2) / 3;
		    int paddedCount = (byteCount + 2) / 3 * 4;
		    char[] result = new char[paddedCount];
		    int i = 0, count = 0;
		    for (; i < byteCount; ) {
			    int byte1 = @in[i++] & 0xFF;
			    int byte2 = i < byteCount? @in[i++] & 0xFF: 0;
			    int byte3 = i < byteCount? @in[i++] & 0xFF: 0;
			    int c1 = byte1 >> 2;
			    int c2 = (byte1 & 3) << 4 | byte2 >> 4;
			    int c3 = (byte2 & 15) << 2 | byte3 >> 6;
			    int c4 = byte3 & 63;
			    result[count++] = s_mapping[c1];
			    result[count++] = s_mapping[c2];
			    // Output positions at or past outCount become '=' padding instead of characters
			    // from the partly empty last group.
			    result[count] = count < outCount? s_mapping[c3]: '=';
			    count++;
			    result[count] = count < outCount? s_mapping[c4]: '=';
			    count++;
		    }
		    return result;
	    }
    	
	    public virtual void run()
	    {
		    try
		    {
			    // After a user cancel, only the cancellation callback is delivered and responses,
			    // errors and end notices are dropped.
			    if(m_callBackType == CALLBACK_CANCELED || !m_canceledByUser)
			    {
				    switch(m_callBackType)
				    {
					    case CALLBACK_CANCELED:
						    m_responseListener.requestCancelled(m_request, m_resend);
						    break;
					    case CALLBACK_RESPONSE:
						    // A received response clears the manager's flag for choosing an access
						    // point on error.
						    NetworkManager.s_instance.m_invokeAPNSelectionOnError = false;
						    bool handled = false;
						    // The manager's generic listener sees each response first; returning
						    // true stops it from reaching this request's own listener.
						    if(NetworkManager.s_instance.m_genericResponseListener != null)
						    {
							    handled = NetworkManager.s_instance.m_genericResponseListener.responseReceived(m_request, m_responseType, m_responseData);
						    }
						
						    if(!handled)
						    {							
							    m_responseListener.responseReceived(m_request, m_responseType, m_responseData);
						    }
						    break;
					    case CALLBACK_ERROR:
						    m_responseListener.errorReceived(m_request, m_errorCode, m_errorMsg);
						    break;
					    case CALLBACK_END:
						    m_responseListener.endOfResponse(m_request);
						    break;
				    }
			    }
		    }
		    catch(Exception ex)
		    {
			    // trace ignored
		    }
		    finally
		    {
			    // Clears the callback fields even when a listener throws, which releases the
			    // response data. The exception itself is swallowed.
			    m_callBackType = -1;
			    m_responseData = null;
			    m_errorMsg = null;
		    }
	    }

        /// <summary>
        /// Reads the Authorization header from the open connection; m_connection is null after
        /// cleanUp, so this works only while a request is in progress.
        /// </summary>
        public virtual String getConnectionRequestProperty()
	    {
		    return m_connection.getRequestProperty(AUTHORIZATION);
	    }

        /// <summary>
        /// Thrown by process when the network configuration cannot form a URL; process catches it
        /// and reports ERROR_NETWORK without retrying.
        /// </summary>
        public class IllegalNetworkConfiguration : System.Exception
        {
            /// <summary>
            /// Creates an instance of an IllegalNetworkConfiguration exception with a null message.
            /// </summary>
            public IllegalNetworkConfiguration():base()
            {
            }

            /// <summary>
            /// Creates an instance of an IllegalNetworkConfiguration exception with
            /// the specified message.
            /// </summary>
            ///
            /// <param name="message">a <code>String</code> message providing the
            ///     cause of the exception.
            /// </param>
            public IllegalNetworkConfiguration(String message):base(message)
            {
            }
        }

    }
}
