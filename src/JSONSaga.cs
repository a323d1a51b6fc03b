/*
 * Plain field holders for a saga record and a server reply.
 */
using UnityEngine;

public class JSONSaga {
	
	public long pid;
	public string sagadata;
	public int stamina;
	public long recovertime;
	public long time;
	
}

public class JSONSagaServer {
	public int resultCode;
	public string returnData;
}
