using UnityEngine;
using System;

//
// 네트워크가 비워지길 기다리는 제어동시성->객체지향 화 클래스
//
public class NetworkClearingWaiter : MonoBehaviour
{
	//
	// HttpPacket링크리스트를 비우는 상황에서 이벤트 다이얼로그를 띄우고,
	// 다이얼로그가 완료될 때만 nextWorkDelegate를 호출해주는 가장 일반적인 객체.
	//
	public static HttpPacket WaitNetworkClearing(
		HttpPacket rootPacket,
		HttpPacketDelegate nextWorkDelegate)
	{
		// Passing no param object means the callback finds ParamObject null.
		return WaitNetworkClearing(
			rootPacket,
			nextWorkDelegate,
			null);
	}
	
	// 패킷에 paramObject를 전달
	public static HttpPacket WaitNetworkClearing(
		HttpPacket rootPacket,
		HttpPacketDelegate nextWorkDelegate,
		System.Object paramObject)
	{
		// The delegate packet is chained after the packets already queued, so it runs only after
		// they clear.
		HttpPacket nextPacket = rootPacket.SendDelegatePacket(
			nextWorkDelegate,
			null,
			paramObject);
		
		HttpEventDialog eventDialog = HttpEventDialog.CreateHttpEventDialog();
		// The event dialog follows this packet and closes once it has been posted.
		eventDialog.AddPostingObject(nextPacket.gameObject);
		
		return nextPacket;
	}
}
