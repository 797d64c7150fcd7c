using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

// This claass contains a set of waypoints used for pathfinding
public class WaypointSet
	{
	/// <summary>
	/// Name of owning entity.  Not strictly necessary, but useful for debugging and for checking for (shared) waypoint set loads
	/// </summary>
	public string entityName;

	// Contains all the waypoints.  Keys are waypoint unique ids.  Values are waypoints.
	public Dictionary<int,WaypointData> waypoints = new Dictionary<int,WaypointData>();

    // distance from the ground to the top edge of the waypoints
    public static float offsetToTopOfWaypointPost = 0.75f;

	public override string ToString()
		{
		return "WaypointSet: " + this.waypoints.Count;
		}
		
		
	// Adds a new unconnected waypoint.  If a link exists between this one and any others, the
	// links should be initialized to correctly reference this waypoint as the "destination".
    // called during imported WaypointLinks.
	public void addWaypoint(int uid, Vector3 position)
        {
        // make sure we don't already have a waypoint with this name
        foreach(WaypointData existingWaypoint in this.waypoints.Values)
            {
            // A duplicate uid keeps the first waypoint, and the later position is dropped after
            // logging.
            if (existingWaypoint.uniqueId == uid)
                {
                DebugConsole.Log("Duplicate named waypoint in building waypoint links: " + this.entityName + ", uid " + uid);
                return;
                }
            }

        // create new waypoint and add to list
        WaypointData waypoint = new WaypointData(uid, position);
        this.waypoints[uid] = waypoint;
        }


	// Add a link between two existing waypoint and create links in both waypoints connecting them together.
	public void addWaypointLinkPair(int uidA, int uidB,eWaypointLinkType linkType, float cost)
        {
        if (!this.waypoints.ContainsKey(uidA))
            {
            DebugConsole.Log("Unknown waypoint id " + uidA + " in " + this.entityName);
            return;
            }

        if (!this.waypoints.ContainsKey(uidB))
            {
            DebugConsole.Log("Unknown waypoint id " + uidB + " in " + this.entityName);
            return;
            }

        // Links go on both waypoints with the same type and cost. The route readout takes costs
        // solved outward from the destination, which match costs toward it only when links run
        // both ways.
        this.waypoints[uidA].addLink(this, uidB, linkType, cost);
        this.waypoints[uidB].addLink(this, uidA, linkType, cost);
        }


	// Auto-generate appropriate links between nearby waypoints given building geometry
	public void autoGenerateLinks(Entity ent)
        {
        // clear out any old links
        foreach(WaypointData wpt1 in this.waypoints.Values)
            {
            // Links are rebuilt from scratch each time.
            wpt1.links.Clear();
            }

        // bail if this entity doesn't have a prefab
        if (ent.prefab == null)
            {
            // With no prefab the set is left with no links at all.
            return;
            }

        // range of view cone at which waypoints should be considered seen (adjusted for cos)
        float maxViewConeAngle = Mathf.Cos(40.0f / 180.0f * Mathf.PI);

        // look for waypoint pairs under LOS using a raycast
        foreach(WaypointData wpt1 in this.waypoints.Values)
            {
            // build a copy so we can sort
            List<WaypointData> waypointsByNearestToFarest = new List<WaypointData>(this.waypoints.Values);
           
            // sort list of waypoints with nearest first relying on several bad named criteria
            WaypointNearToFarComparer nearToFarComparer = new WaypointNearToFarComparer (wpt1);
            // Candidates are tried nearest first, so a near waypoint gets linked and then
            // suppresses farther ones in a similar heading through the cone test below.
            waypointsByNearestToFarest.Sort (nearToFarComparer);

            // for nearby waypoints, including wpt1
            foreach(WaypointData wpt2 in waypointsByNearestToFarest)
                {
                // if a test is needed...
                if (wpt1 != wpt2 && ! wpt1.hasLink(wpt2))
                    {
                    // raycast test
                    bool okToLink = true;

                    // build a ray from the proposed link
                    Vector3 dPos = wpt2.position - wpt1.position;
                    // Pairs already joined from wpt2's pass are skipped above, since
                    // addWaypointLinkPair adds a link on both waypoints. A height gap over 2.0 is
                    // never linked, whatever lies between.
                    if (Mathf.Abs (dPos.y) > 2.0f)
                        {
                        // Do not link to waypoint on a drastically displaced floor above/below
                        continue;
                        }

                    Vector3 link = dPos.normalized;

                    // check roughly planar direction of link relative to tested link
                    Vector3 rayDirection = link;
                    // Only the planar heading is compared, so a link up a slope and a flat one in
                    // the same heading suppress each other.
                    rayDirection.y = 0.0f;
                    rayDirection.Normalize ();
                    foreach (WaypointLink existingLink in wpt1.links)
                        {
                        // look for a link pointing roughly in the same planar direction as the proposed link
                        Vector3 testLink = (this.waypoints[existingLink.toUid].position - wpt1.position);
                        testLink.y = 0.0f;
                        testLink.Normalize();

                        // compute cos of angle between this connected link and the potential link by computing dot product - cos of angle for unit vectors.
                        float cosThetaOfLinks = Vector3.Dot (testLink, rayDirection);
                        // maxViewConeAngle is cos 40° ≈ 0.766, so a candidate within 40° of an
                        // existing link's planar heading is rejected.
                        if (cosThetaOfLinks >= maxViewConeAngle)
                            {
                            // other links suppress it since they
                            okToLink = false;
                            break;
                            }
                        }
                    if (!okToLink)
                        {
                        continue;
                        }

                    // build ray
                    Ray ray = new Ray (wpt1.position + new Vector3 (0.0f, offsetToTopOfWaypointPost, 0.0f), link);
                    // The ray starts 0.75 above wpt1 and runs the full 3D distance, so it ends
                    // 0.75 above wpt2.
                    float rayLength = dPos.magnitude;

                    RaycastHit[] hitTestRes = Physics.RaycastAll (ray, rayLength);
                    List <RaycastHit> hitTestResults = new List<RaycastHit>(hitTestRes);
                    
                    eWaypointLinkType linkType = eWaypointLinkType.eWaypointLinkType_None;

                    if (hitTestResults.Count > 0)
                        {
                        // first sort the list nearest to farthest
                        RaycastHitNearToFarComparer hitNearToFarComparer = new RaycastHitNearToFarComparer();
                        // Whatever the order, any building hit rejects the link. Sorting only
                        // decides the type, which ends up as that of the farthest door or window
                        // hit.
                        hitTestResults.Sort (hitNearToFarComparer);

                        // and walk down to test the ones we might have hit
                        foreach(RaycastHit hit in hitTestResults)
                            {
                            // Tags are tested in this order, so a collider matching Door or Window
                            // counts as that even if it would also match building. Colliders
                            // matching none of the tags do not block.
                            if (TDLUnityHelpers.hasTagSelfOrParents(hit.collider.gameObject, "Door"))
                                {
                                // intersects the door's collider
                                linkType = eWaypointLinkType.eWaypointLinkType_Door;
                                }
                            else if (TDLUnityHelpers.hasTagSelfOrParents(hit.collider.gameObject, "Window"))
                                {
                                // intersects the window's collider
                                linkType = eWaypointLinkType.eWaypointLinkType_Window;
                                }
                            else if (TDLUnityHelpers.hasTagSelfOrParents(hit.collider.gameObject, "WindowBlinds"))
                                { 
                                // ignore window blinds.
                                continue;
                                }
                            else if (TDLUnityHelpers.hasTagSelfOrParents(hit.collider.gameObject, "building"))
                                { 
                                // intersects the building's mesh collider - generally a no no
                                okToLink = false;
                                break;
                                }
                            }
                        }
                    
                    // nothing blocked the link, so add it.
                    if (okToLink)
                        {
                        // This cost is replaced by the distance-based cost in solveAllRoutes.
                        this.addWaypointLinkPair (wpt1.uniqueId,  wpt2.uniqueId, linkType, WaypointLink.typeToCost(linkType));
                        }
                    }
                }    
            }// for every waypoint in the waypoints waypoint set
        }// generate links



	// Call this to force the waypoint set to solve all possible routes.  Be sure to sub-mesh your waypoints
	// so this routine doesn't take too much time!
	public bool solveAllRoutes()
        {
        // This method employs Djisktra's Algorithm for finding shortest routes.

        // for each waypoint, reset all the routes.
        foreach(WaypointData waypoint in this.waypoints.Values)
            {
            // Cleared first so routes from an earlier solve do not survive, including those to a
            // waypoint whose solve now fails.
            waypoint.routesToOtherWaypoints.Clear();
            }

        // For each waypoint, update the effective total cost of every link out of it.
        foreach (WaypointData fromWaypoint in this.waypoints.Values)
            {
            // For every link out of the waypoint, update the effective total cost of the link based on distance
            for (int i=0; i < fromWaypoint.links.Count;++i)
            {
                WaypointLink linkOut = fromWaypoint.links[i];

                // find waypoint to which this link gets to
                WaypointData toWaypoint = null;
                foreach (WaypointData valueWaypoint in this.waypoints.Values)
                    {
                    if (valueWaypoint.uniqueId == linkOut.toUid)
                        {
                        toWaypoint = valueWaypoint;
                        break;
                        }
                    }
                // A link to an unknown uid is logged and keeps its previous cost.
                if (toWaypoint == null)
                    {
                    DebugConsole.Log("Invalid waypoint id " + linkOut.toUid + " in " + this.entityName);
                    continue; // skip this link and go on with the next one
                    }

                // consider total cost of this link taking cost and distance in account because we don't want long links stretching
                // around a building to be a reasonable route compared to ones running through the door
                float distance = (fromWaypoint.position - toWaypoint.position).magnitude;
                // Cost is recomputed from geometry here, replacing the cost given when the link
                // was added. The exponent above 1 makes one long hop dearer than short hops of the
                // same total: a 10 m link costs about 11.22, while two 5 m links cost about 5.42
                // each, 10.84 in all.
                linkOut.cost = Mathf.Pow(distance, 1.05f);
                if (linkOut.linkType == eWaypointLinkType.eWaypointLinkType_Door)
                    {
                    // A 10 m door link costs about 11.22 × 1.5 ≈ 16.83.
                    linkOut.cost *= 1.5f;
                    }
                else if (linkOut.linkType == eWaypointLinkType.eWaypointLinkType_Window)
                    {
                    // Windows cost more than doors: a 10 m window link costs about 11.22 × 1.9 ≈
                    // 21.32.
                    linkOut.cost *= 1.9f;
                    }
            }
            }

        // For each waypoint, use Djisktra's algorithm to compute a route to every other waypoint.
        foreach (WaypointData fromWaypoint in this.waypoints.Values)
            {
            // Once we have all the costs updates compute a mesh of paths to all other waypoints, keeping the preferred start link with connecting these paths
            bool solve = this.solveMesh (fromWaypoint.uniqueId);
            // All link costs must be updated by the loop above before any solve. Each solve
            // overwrites every currentCost, so routes have to be read out here before the next
            // one.
            if (!solve)
            {
                // When a solve fails, no waypoint gets a route keyed by this uid.
                continue; // been some errors with some buildings with a dev sliding waypoint, exception logging will become spammy, so failing silently
            }

            // record the preferred link out of the from waypoint to the target waypoint
            foreach(WaypointData endWaypoint in this.waypoints.Values)
                {
                if (endWaypoint != fromWaypoint)
                    {
                    WaypointLink cheapestLinkOut = null;
                    float lowestLinkOutCost = WaypointData.WPT_COST_INFINITE;

                    // among links out of this waypoint, consider the route going in direction of cheapest from waypoint
                    foreach(WaypointLink link in endWaypoint.links)
                        {
                        // After solveMesh, every currentCost holds the cost from fromWaypoint, so
                        // the neighbor whose cost plus this link's is lowest is taken as the next
                        // hop from endWaypoint toward it. The strict comparison keeps the first link
                        // on ties and never picks a neighbor still at WPT_COST_INFINITE.
                        WaypointData endWaypointNeighbor = waypoints[link.toUid];
                        if (endWaypointNeighbor.currentCost + link.cost < lowestLinkOutCost)
                            {
                            lowestLinkOutCost = endWaypointNeighbor.currentCost + link.cost;
                            cheapestLinkOut = link;
                            }
                        }

                    // The route is stored on the end waypoint, keyed by fromWaypoint's uid, as the
                    // uid of the next waypoint. 0 is stored when no neighbor has a cost below
                    // WPT_COST_INFINITE, including when the end waypoint has no links.
                    if (cheapestLinkOut != null)
                        {
                        // record the next winpoitn towards the end waypoint
                        endWaypoint.routesToOtherWaypoints[fromWaypoint.uniqueId] = cheapestLinkOut.toUid;
                        }
                    else
                        {
                        // sub out here?  unused areas can cause path blockage...
                        endWaypoint.routesToOtherWaypoints[fromWaypoint.uniqueId] = 0;
                        }
                    }// for each other link
                }// solve to all waypoints
            }// computed route to every other waypoint for each waypoint

        return true;
        }


	/// <summary>
	/// Solves all of the routes to and from a single waypoint.
	/// </summary>
	/// <returns><c>true</c>, if single waypoints was solved, <c>false</c> otherwise.</returns>
	/// <param name="uid">the id for the waypoint to solve</param>
	public bool solveMesh(int uid)
        {
        // quick out to avoid odd stuff in some weird buildings
        if (waypoints.Count == 0)  return false; // guarding against bad building geometry with no waypoints

        // reset so that everything has a cost of _INFINITE, initial waypoint has a cost of 0, and no node is considered visited
        this.resetSolution();
        // Runs Dijkstra from uid over link costs, leaving each waypoint's cheapest cost from uid
        // in currentCost. uid must be a key of waypoints. Marking the start visited keeps it out
        // of the queue, so its neighbors are seeded here with their link costs.
        this.waypoints[uid].currentCost = 0.0f;
        this.waypoints[uid].unvisited = false;

        // For each neighbor of the initial waypoint, update the the neighbor's cost from the initial waypoint (so it can be put on the queue)
        foreach (WaypointLink initialLink in this.waypoints[uid].links)
            {
            WaypointData linkedWaypoint = this.waypoints[initialLink.toUid];
            if (linkedWaypoint.unvisited)
                {
                // check to see if going to this link toward the destination waypoint is cheaper than to our neighbor
                float currentCost = initialLink.cost;
                if (currentCost < linkedWaypoint.currentCost)
                    {
                    linkedWaypoint.currentCost = currentCost;
                    }
                }
            }
        
        // now put all of the unvisited waypoints on the list to be processed
        List<WaypointData> unvisitedWaypointQueue = new List<WaypointData>();
        foreach(WaypointData waypoint in this.waypoints.Values)
            {
            if (waypoint.unvisited)
                {
                unvisitedWaypointQueue.Add (waypoint);
                }
            }

        // while there are more waypoints to visit, visit them, expanding out from the waypoints with lowest current known cost
        while(unvisitedWaypointQueue.Count > 0)
            {
            WaypointData testWaypoint = null;
            float cheapestCost = WaypointData.WPT_COST_INFINITE;

            // walk the queue looking for the cheapest waypoint
            foreach (WaypointData queuedWaypoint in unvisitedWaypointQueue)
                {
                // The linear scan makes each solve quadratic in the waypoint count, and
                // solveAllRoutes runs one solve per waypoint. With 100 waypoints that is 100
                // solves of roughly 10,000 comparisons each. Waypoints at WPT_COST_INFINITE are
                // never chosen.
                if (queuedWaypoint.currentCost < cheapestCost)
                    {
                    cheapestCost = queuedWaypoint.currentCost;
                    testWaypoint = queuedWaypoint;
                    }
                }

            // out if no waypoint could be found
            if (testWaypoint == null)
                {
                // Reached when no queued waypoint has a cost below WPT_COST_INFINITE, that is,
                // when part of the set is not linked to uid. Costs solved so far stay in place.
                return false; // guarding against potential geometry error.
                }

            // remove cheapest waypoint from the queue so it isn't considered again and mark it as visited
            unvisitedWaypointQueue.Remove (testWaypoint);
            testWaypoint.unvisited = false;

            // for each link out of the waypoint, push the cost of the route through this waypoint forward if it is cheaper
            foreach(WaypointLink link in testWaypoint.links)
                {
                WaypointData linkedWaypoint = waypoints[link.toUid];
                if (linkedWaypoint.unvisited)
                    {
                    // consider the cost through the link
                    float costThroughLink = testWaypoint.currentCost + link.cost;

                    // update to true cheapest cost
                    if (costThroughLink < linkedWaypoint.currentCost)
                        {
                        linkedWaypoint.currentCost = costThroughLink;
                        }
                    }// linked waypoint is unvisited
                }// all links of the popped waypoint
            }// still something in the waypoints queue
        // at this point all waypoints should have been visited and all of the best paths have been explored.

        return true;
        }// solve route


	// This method sets up the data needed to for the solveRoutes method
	public void resetSolution()
        {
        foreach(WaypointData waypoint in this.waypoints.Values)
            {
            waypoint.resetSolution();
            }
        }

	/// <summary>
	/// Finds the closest link to a given worldPosition within a building, given a building context.
	/// </summary>
	/// <returns>The waypoint.</returns>
	/// <param name="targetPosition">Target position.</param>
	/// <param name="building">Building.</param>
	public WaypointData findNearestWaypoint(WorldPosition targetPosition, WorldObject building, int ignoreThisUid, bool notTooNear)
        {
        // Waypoints are compared in client coordinates, so the target is converted first.
        Vector3 clientPosition = targetPosition.toClient();

        return this._findNearestWaypoint(clientPosition, building, ignoreThisUid, notTooNear);
        }

    /// <summary>
    /// Returns null when no waypoint other than ignoreThisUid passes the distance and reachability
    /// tests. 10.0e6 is a squared distance, so nothing beyond about 3162 in that measure is chosen.
    /// </summary>
    private WaypointData _findNearestWaypoint(Vector3 unityCoordsPos, WorldObject building, int ignoreThisUid, bool notTooNear)
        {
        WaypointData closestWaypoint = null;
        float minSquareDistance = 10.0e6f; // start high

        // walk all the waypoints, track the least
        foreach(WaypointData waypoint in this.waypoints.Values)
            {

            if (waypoint.uniqueId != ignoreThisUid)
            	{
            	// Waypoint positions are building-local, so they are brought into the client space
            	// of unityCoordsPos before comparing.
            	Vector3 testUnityCoordsPos = building.toWorldCoords(waypoint.position).toClient();
            	testUnityCoordsPos.y += 1.0f; // move the waypoint origin up a meter since they are on the ground but people's is in center

            	float squareDistance = MathHelpers.distanceToSquaredExagerateVertical(testUnityCoordsPos, unityCoordsPos, 3.0f);

            	// The default stance locations are very close to the height of the ground and the default path end locations are very close to the waypoints.
            	// If the start and end locations are near each other, and the the waypoint is also near both of these points, it may be selected as the 
            	// starting and end point for a bit of an odd pathing maneuver high and low around wall stances in some buildings.  To work around this tweak the 
            	// reasonable start point logic to discard waypoints that are closer than 0.5f to the desired start point.
            	if (notTooNear && squareDistance <= 0.5f*0.5f)
            		{
            		continue;
            		}

            	// The nav mesh query runs only for candidates nearer than the current best, which
            	// keeps queries few. A nearer unreachable waypoint is skipped, so a farther
            	// reachable one can still win.
            	if (squareDistance < minSquareDistance) // new best, check that it can be walked to
            		{
					// use the pathfinding nav mesh to check to see if the waypoint can be reached from the position.
					if (!Scenario.Singleton.canPathBetween(testUnityCoordsPos, unityCoordsPos))
						{
						continue;
						}

					// new nearest waypoint 
					minSquareDistance = squareDistance;
					closestWaypoint = waypoint;
					}
            	}// not the ignore waypoint
            }// for all waypoints

        return closestWaypoint;
        }// find nearest waypoint.


	/// <summary>
	/// Outputs summary of all of the route segments in this building, for debugging purposes, in a human-digestable format.
	/// </summary>
	public void debugDump(string entityName)
		{
		// build massive buffer of text to make output faster
		string fullDump = "\n" + "========================================================\r\n";

		// start by sorting keys in case they are not already a sequential list
		List<int> uids = new List<int>(this.waypoints.Keys);
		// Keys are sorted so dumps of the same set list waypoints in the same order.
		uids.Sort();

		fullDump += entityName + " Waypoint Set Dump : " + this.waypoints.Count + " waypoints\r\n"; 
		foreach(int uid in uids)
			{
			WaypointData waypoint = this.waypoints[uid];
			fullDump += "Waypoint #" + waypoint.uniqueId + " pos=" + waypoint.position.TDLToString () + "  link count=" + waypoint.links.Count + "\r\n";
		
			foreach(WaypointLink link in waypoint.links)
				{
				fullDump += "   Link " + link.toUid + "  cost=" + link.cost + "  type=" + link.linkType + "\r\n";
				}

            // very detailed route information which is super noisy.
			if (ContentGen.debugDumpWaypointInfoSuperDetailed && entityName.IndexOf ("2story") >= 0)
				{
				// Per-route lines are written only when the flag is set and the entity name
				// contains "2story".
				List<int> waypointUidList = new List<int> (waypoint.routesToOtherWaypoints.Keys);
				waypointUidList.Sort ();
				foreach (int waypointUid in waypointUidList)
					{
					fullDump += "   Route to " + waypointUid + " is  via. " + waypoint.routesToOtherWaypoints [waypointUid] + "\r\n";
					}
				}
			}
		fullDump += "----------------------------------------------------------------\r\n";

		// write to file
		File.AppendAllText ("waypoint_debug.txt", fullDump);
        }

	/// <summary>
	/// Tests the appropriate operation of waypoint set's solver.
	/// </summary>
	public static void test()
		{
		// Every waypoint is expected to hold 5 routes, one per other waypoint, so every solve must
		// succeed on this graph.
		DebugConsole.Log("WaypointSet.test");

		// build waypoint set
		WaypointSet waypoints = new WaypointSet();
		waypoints.entityName = "TestWaypoints";

		// add waypoints
		waypoints.addWaypoint(1, new Vector3(4.0f, 0.0f, 1.0f));
		waypoints.addWaypoint(2, new Vector3(3.5f, 0.0f, 2.5f));
		waypoints.addWaypoint(3, new Vector3(4.0f, 00.0f, 4.0f));
		waypoints.addWaypoint(4, new Vector3(2.5f, 00.0f, 6.0f));
		waypoints.addWaypoint(5, new Vector3(0.5f, 00.0f, 4.0f));
        waypoints.addWaypoint(6, new Vector3(2.0f, 00.0f, 2.0f));

        // add the interconnections
        var wpt = waypoints.waypoints[1];
		wpt.addLink(waypoints, 2, eWaypointLinkType.eWaypointLinkType_None, 1.0f);

		wpt = waypoints.waypoints[2];
		wpt.addLink(waypoints, 6, eWaypointLinkType.eWaypointLinkType_Window, 1.0f);
		wpt.addLink(waypoints, 3, eWaypointLinkType.eWaypointLinkType_None, 1.0f);

		wpt = waypoints.waypoints[3];
		wpt.addLink(waypoints, 4, eWaypointLinkType.eWaypointLinkType_Door, 1.0f);
		wpt.addLink(waypoints, 5, eWaypointLinkType.eWaypointLinkType_None, 1.0f);

		wpt = waypoints.waypoints[4];
		// sink

		wpt = waypoints.waypoints[5];
		wpt.addLink(waypoints, 6, eWaypointLinkType.eWaypointLinkType_None, 1.0f);

        wpt = waypoints.waypoints[6];
		// no sink

		// solve it
		waypoints.solveAllRoutes();

		// Print the results to the log
		foreach(WaypointData waypoint in waypoints.waypoints.Values)
			{
			DebugConsole.Log("WaypointData " + waypoint);
            Debug.Log("WaypointData " + waypoint);
			foreach(WaypointLink link in waypoint.links)
				{
				DebugConsole.Log("  Link " + link);
                Debug.Log("  Link " + link);
				}
			}

		// assert code is all right
		DebugConsole.Assert(waypoints.waypoints.Count == 6, "Expected 6 waypoints");

		wpt = waypoints.waypoints[1];
		DebugConsole.Assert(wpt.links.Count == 1, "Waypoint 1 Expected 1 link");
		DebugConsole.Assert(wpt.routesToOtherWaypoints.Count == 5, "Waypoint 1 Expected 5 routes");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[2] == 2, "Waypoint 1 Expected route to 2 to be 2");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[3] == 2, "Waypoint 1 Expected route to 3 to be 2");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[4] == 2, "Waypoint 1 Expected route to 4 to be 2");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[5] == 2, "Waypoint 1 Expected route to 5 to be 2");
        DebugConsole.Assert(wpt.routesToOtherWaypoints[6] == 2, "Waypoint 1 Expected route to 6 to be 2");

		wpt = waypoints.waypoints[2];
		DebugConsole.Assert(wpt.links.Count == 3, "Waypoint 2 Expected 3 links");
		DebugConsole.Assert(wpt.routesToOtherWaypoints.Count == 5, "Waypoint 2 Expected 5 routes");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[1] == 1, "Waypoint 2 Expected route to 1 to be 1");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[3] == 3, "Waypoint 2 Expected route to 3 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[4] == 3, "Waypoint 2 Expected route to 4 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[5] == 3, "Waypoint 2 Expected route to 5 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[6] == 6, "Waypoint 2 Expected route to 6 to be 6");

		wpt = waypoints.waypoints[3];
		DebugConsole.Assert(wpt.links.Count == 3, "Waypoint 3 Expected 3 links");
		DebugConsole.Assert(wpt.routesToOtherWaypoints.Count == 5, "Waypoint 3 Expected 5 routes");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[1] == 2, "Waypoint 3 Expected route to 1 to be 1");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[2] == 2, "Waypoint 3 Expected route to 2 to be 2");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[4] == 4, "Waypoint 3 Expected route to 4 to be 4");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[5] == 5, "Waypoint 3 Expected route to 5 to be 5");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[6] == 2, "Waypoint 3 Expected route to 6 to be 2");

		wpt = waypoints.waypoints[4];
		DebugConsole.Assert(wpt.links.Count == 1, "Waypoint 4 Expected 1 links");
		DebugConsole.Assert(wpt.routesToOtherWaypoints.Count == 5, "Waypoint 4 Expected 5 routes");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[1] == 3, "Waypoint 4 Expected route to 1 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[2] == 3, "Waypoint 4 Expected route to 2 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[3] == 3, "Waypoint 4 Expected route to 3 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[5] == 3, "Waypoint 4 Expected route to 5 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[6] == 3, "Waypoint 4 Expected route to 6 to be 3");

        wpt = waypoints.waypoints[5];
		DebugConsole.Assert(wpt.links.Count == 2, "Waypoint 5 Expected 2 links");
		DebugConsole.Assert(wpt.routesToOtherWaypoints.Count == 5, "Waypoint 5 Expected 5 routes");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[1] == 3, "Waypoint 5 Expected route to 1 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[2] == 3, "Waypoint 5 Expected route to 2 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[3] == 3, "Waypoint 5 Expected route to 3 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[4] == 3, "Waypoint 5 Expected route to 5 to be 3");
        DebugConsole.Assert(wpt.routesToOtherWaypoints[6] == 6, "Waypoint 5 Expected route to 6 to be 6");

        wpt = waypoints.waypoints[6];
		DebugConsole.Assert(wpt.links.Count == 2, "Waypoint 6 Expected 2 links");
		DebugConsole.Assert(wpt.routesToOtherWaypoints.Count == 5, "Waypoint 4 Expected 5 routes");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[1] == 2, "Waypoint 4 Expected route to 1 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[2] == 2, "Waypoint 4 Expected route to 2 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[3] == 2, "Waypoint 4 Expected route to 3 to be 3");
		DebugConsole.Assert(wpt.routesToOtherWaypoints[4] == 2, "Waypoint 4 Expected route to 4 to be 3");
        DebugConsole.Assert(wpt.routesToOtherWaypoints[5] == 5, "Waypoint 4 Expected route to 5 to be 3");
        }// test
    }
