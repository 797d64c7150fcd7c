using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ActorTests : SceneTest
{
	readonly ITestOutputHelper o;
	public ActorTests(ITestOutputHelper o) { this.o = o; }

	[Fact]
	public void probe()
	{
		enterSoloWorld();
		TDLPlayer p = LocalPlayerManager.p.tdlPlayer;
		Building b = WorldObject.all.Values.OfType<Building>().First();
		WorldPosition w = b.wp;
		p.setPlayerPosition(w);
		TheDeadLinger.tdl.CheckLocalPlayerPositionAgainstGraphicsOrigin();
		p.avatar.transform.position = w.toClient();
		p.sprial.resetGenerator();
		run("wait 5");
		o.WriteLine("player " + p.wp + " client " + p.avatar.transform.position + " b " + b.wp + " avatar " + (b.avatar ? b.avatar.transform.position.ToString() : "none") + " inB " + p.currentBuildingUid + " wz " + p.currentBuildingWaypointZoneUid);
		if (b.avatar) foreach (Collider c in b.avatar.GetComponentsInChildren<Collider>()) o.WriteLine(" col " + c.gameObject.name + " " + c.gameObject.tag + " " + c.bounds);
		o.WriteLine("waypoints " + b.entity.waypointSet.waypoints.Count);
		Zombie z = ZombieContentGen.spawnZombie(RandomGenerator.Singleton, p.wp + new Vector3(5, 0, 0), false) as Zombie;
		run("wait 2");
		ZombieGameObject zgo = z.avatar ? z.avatar.GetComponent<ZombieGameObject>() : null;
		o.WriteLine("zombie " + z.wp + " avatar " + (z.avatar != null) + " zgo " + (zgo != null) + " own " + z.isLocalOwnership);
		for (int i = 0; i < 10 && zgo; i++) {
			run("wait 1");
			o.WriteLine(" t " + Time.time + " st " + zgo.aiState + " pm " + zgo.pathMode + " tp " + (zgo.targetPlayer != null) + " zwp " + z.wp + " sends " + ZombieGameObject.zombieSends + " hp " + p.hitPoints);
		}
	}
}
