using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class PlayerTests : SceneTest
{
	readonly ITestOutputHelper o;
	public PlayerTests(ITestOutputHelper o) { this.o = o; }
	TDLPlayer player { get { return LocalPlayerManager.p.tdlPlayer; } }

	[Fact]
	public void probe()
	{
		enterSoloWorld();
		GameObject rig = TDLCharacterMotor.GlobalTDLPlayerControllerGameObject;
		TDLCharacterMotor m = rig.GetComponent<TDLCharacterMotor>();
		o.WriteLine("active " + rig.activeInHierarchy + " state " + player.PState + " wp " + player.wp + " pos " + rig.transform.position + " grounded " + m.grounded + " alt " + Scenario.Singleton.altitudeAt(player.wp));
		for (int i = 0; i < 10; i++) { run("wait 1"); o.WriteLine("t " + Time.time + " state " + player.PState + " wp " + player.wp + " pos " + rig.transform.position + " grounded " + m.grounded + " v " + m.movement.velocity + " alt " + Scenario.Singleton.altitudeAt(player.wp) + " ctl " + TheDeadLinger.tdl.gameControlsActive); }
		run("hold W");
		for (int i = 0; i < 5; i++) { run("wait 1"); o.WriteLine("W t " + Time.time + " wp " + player.wp + " pos " + rig.transform.position + " grounded " + m.grounded + " v " + m.movement.velocity + " alt " + Scenario.Singleton.altitudeAt(player.wp)); }
		run("release W");
		run("mouse 20 0");
		o.WriteLine("rot " + rig.transform.rotation.eulerAngles + " cam " + LocalPlayerManager.p.localCamera.transform.rotation.eulerAngles + " pitch " + TDLMouseLook.Instance.currentPitchDeg);
		run("mouse 0 20");
		run("frames 2");
		o.WriteLine("rot " + rig.transform.rotation.eulerAngles + " cam " + LocalPlayerManager.p.localCamera.transform.rotation.eulerAngles + " pitch " + TDLMouseLook.Instance.currentPitchDeg);
		o.WriteLine("all " + WorldObject.all.Count + " " + string.Join(",", WorldObject.all.Values.GroupBy(x => x.GetType().Name).Select(g => g.Key + ":" + g.Count())));
		o.WriteLine("loot " + WorldObject.all.Values.Count(x => x.entity != null && LootTable.loots.ContainsKey(x.entity.entityName)));
		foreach (WorldObject mv in WorldObject.all.Values.Where(x => x.entity != null && LootTable.loots.ContainsKey(x.entity.entityName)).OrderBy(x => x.wp.distTo(player.wp)).Take(10))
			o.WriteLine("item " + mv.entity.entityName + " " + mv.GetType().Name + " carry " + mv.entity.carry + " d " + mv.wp.distTo(player.wp) + " av " + (mv.avatar != null) + " wp " + mv.wp);
	}
}
