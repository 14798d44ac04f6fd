using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;

/// <summary>
/// One chunk of the endless road, beside its SplineComputer and PathGenerator. It continues the road
/// from the two points it is handed with points that turn by random angles and fall, and lines the
/// built ribbon with numbered glass gates, their perfect zones and (Currency cohort) coins. Every
/// road point is also kept in one list across chunks for boost steering.
/// </summary>
public class SplineController : MonoBehaviour
{
    public SplineComputer sc;
    public GameObject gatePrefab;
    public GameObject perfectZonePrefab;
    public GameObject coinPrefab;

    /// <summary>
    /// Points added after the two handed ones.
    /// </summary>
    public int newPoints = 7;
    public float minSpacing = 8f;
    public float maxSpacing = 10f;
    /// <summary>
    /// Degrees of turn at each point. 28 degrees over 8 units still leaves a radius near 16.
    /// </summary>
    public float minTurn = 8f;
    public float maxTurn = 28f;
    public float minSlope = 0.15f;
    public float maxSlope = 0.25f;
    /// <summary>
    /// The road's heading stays within this many degrees of +z.
    /// </summary>
    public float maxHeading = 80f;

    /// <summary>
    /// On a gap chunk the road starts again this far ahead of and below the last handed point.
    /// </summary>
    public float gapForward = 4.5f;
    public float gapDrop = 7f;

    public float gateSpacing = 12f;
    /// <summary>
    /// No gate within this distance of the start of the road after a gap (the landing).
    /// </summary>
    public float gapGateClearance = 8f;
    public float coinHeight = 0.8f;

    private static List<Vector3> roadPoints = new List<Vector3>();
    private static int nextGateNumber = 1;
    private static float distanceToNextGate = 10f;

    /// <summary>
    /// Forgets the road points of the last scene's chunks.
    /// </summary>
    public static void ResetSplineList()
    {
        roadPoints.Clear();
    }

    /// <summary>
    /// Gate numbering starts again at 1.
    /// </summary>
    public static void Reset()
    {
        nextGateNumber = 1;
        distanceToNextGate = 10f;
    }

    public void InitializePoints(Vector3 start, Vector3 end, Vector3 startNormal, Vector3 endNormal, bool isGap)
    {
        if (sc == null || sc.gameObject != gameObject)
        {
            sc = GetComponent<SplineComputer>();
        }
        bool firstChunk = roadPoints.Count == 0;

        List<SplinePoint> points = new List<SplinePoint>();
        points.Add(new SplinePoint(start, startNormal));
        points.Add(new SplinePoint(end, endNormal));

        Vector3 flat = new Vector3(end.x - start.x, 0, end.z - start.z);
        float heading = flat.sqrMagnitude > 0.0001f ? Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg : 0;
        Vector3 last = end;
        int straight = 1;
        if (isGap)
        {
            // The ball leaves the edge at about 18 units/s and falls at 20, so it comes down a little
            // past this point, on the lower road: a skip.
            last = last + Heading(heading) * gapForward + Vector3.down * gapDrop;
            points.Add(new SplinePoint(last, Vector3.up));
        }
        for (int i = 0; i < newPoints; i++)
        {
            // The first new segment (and the one after a gap's landing) goes straight on, so the
            // road meets the previous chunk without a kink and a landing ball is not thrown off.
            if (i >= straight)
            {
                // The further the road already points away from +z, the likelier it turns back.
                float towardForward = heading > 0 ? -1 : 1;
                float backChance = 0.5f + 0.5f * Mathf.Abs(heading) / maxHeading;
                float turn = Random.Range(minTurn, maxTurn) * (Random.value < backChance ? towardForward : -towardForward);
                if (Mathf.Abs(heading + turn) > maxHeading)
                {
                    turn = -turn;
                }
                heading = Mathf.Clamp(heading + turn, -maxHeading, maxHeading);
            }
            float spacing = Random.Range(minSpacing, maxSpacing);
            last = last + Heading(heading) * spacing + Vector3.down * (spacing * Random.Range(minSlope, maxSlope));
            points.Add(new SplinePoint(last, Vector3.up));
        }

        for (int i = firstChunk ? 0 : 2; i < points.Count; i++)
        {
            roadPoints.Add(points[i].position);
        }

        // The ribbon starts at the second point (the previous chunk's ribbon ends there), a point
        // later on a gap chunk; the first chunk also covers the starting ramp.
        int ribbonStart = firstChunk ? 0 : (isGap ? 2 : 1);
        double clipFrom = (double)ribbonStart / (points.Count - 1);
        foreach (SplineUser user in GetComponents<SplineUser>())
        {
            user.clipFrom = clipFrom;
            user.clipTo = 1;
        }
        sc.SetPoints(points.ToArray());

        if (isGap)
        {
            distanceToNextGate = Mathf.Max(distanceToNextGate, gapGateClearance);
        }
        PlaceGates(clipFrom, isGap);
    }

    private static Vector3 Heading(float degrees)
    {
        return new Vector3(Mathf.Sin(degrees * Mathf.Deg2Rad), 0, Mathf.Cos(degrees * Mathf.Deg2Rad));
    }

    /// <summary>
    /// Walks the ribbon from clipFrom by arc length, putting a gate every gateSpacing units (the
    /// spacing carries over from chunk to chunk) and a coin halfway between gates (none at a gap's
    /// landing).
    /// </summary>
    private void PlaceGates(double clipFrom, bool isGap)
    {
        int samples = (sc.pointCount - 1) * 20;
        double step = (1 - clipFrom) / samples;
        Vector3 previous = sc.EvaluatePosition(clipFrom);
        float walked = 0;
        float nextCoin = !isGap && distanceToNextGate > gateSpacing * 0.5f ? distanceToNextGate - gateSpacing * 0.5f : float.MaxValue;
        for (int i = 1; i <= samples; i++)
        {
            double p = clipFrom + step * i;
            Vector3 position = sc.EvaluatePosition(p);
            float segment = Vector3.Distance(previous, position);
            float before = walked;
            walked += segment;
            previous = position;

            if (walked >= nextCoin)
            {
                if (ABTestManager.TestingCurrency && coinPrefab != null)
                {
                    Vector3 spot = Interpolate(p - step, p, before, walked, nextCoin);
                    Place(coinPrefab, spot + Vector3.up * coinHeight, Quaternion.identity);
                }
                nextCoin = float.MaxValue;
            }
            if (walked >= distanceToNextGate)
            {
                double at = p - step + step * Mathf.InverseLerp(before, walked, distanceToNextGate);
                Vector3 spot = sc.EvaluatePosition(at);
                Vector3 tangent = sc.EvaluatePosition(System.Math.Min(1.0, at + step)) - sc.EvaluatePosition(System.Math.Max(0.0, at - step));
                Quaternion rotation = Quaternion.LookRotation(tangent, Vector3.up);
                if (gatePrefab != null)
                {
                    GameObject gate = Place(gatePrefab, spot, rotation);
                    Checkpoint checkpoint = gate.GetComponent<Checkpoint>();
                    if (checkpoint != null)
                    {
                        checkpoint.number = nextGateNumber;
                    }
                    if (perfectZonePrefab != null)
                    {
                        Place(perfectZonePrefab, spot, rotation);
                    }
                }
                nextGateNumber++;
                nextCoin = distanceToNextGate + gateSpacing * 0.5f;
                distanceToNextGate += gateSpacing;
            }
        }
        distanceToNextGate -= walked;
    }

    private Vector3 Interpolate(double fromPercent, double toPercent, float fromLength, float toLength, float length)
    {
        double t = Mathf.InverseLerp(fromLength, toLength, length);
        return sc.EvaluatePosition(fromPercent + (toPercent - fromPercent) * t);
    }

    private GameObject Place(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject go = Instantiate(prefab, position, rotation);
        go.transform.SetParent(transform, true);
        return go;
    }

    /// <summary>
    /// The next road point ahead of position: the nearest road point, or the one after it when the
    /// position is already past it (or within a unit of it) along the road.
    /// </summary>
    public static Vector3 GetNextPoint(Vector3 position)
    {
        if (roadPoints.Count == 0)
        {
            return position + Vector3.forward;
        }
        int nearest = 0;
        float best = float.MaxValue;
        for (int i = 0; i < roadPoints.Count; i++)
        {
            float d = (roadPoints[i] - position).sqrMagnitude;
            if (d < best)
            {
                best = d;
                nearest = i;
            }
        }
        if (nearest < roadPoints.Count - 1)
        {
            Vector3 along = roadPoints[nearest + 1] - roadPoints[Mathf.Max(0, nearest - 1)];
            along = new Vector3(along.x, 0, along.z).normalized;
            Vector3 offset = position - roadPoints[nearest];
            if (Vector3.Dot(new Vector3(offset.x, 0, offset.z), along) > -1f)
            {
                return roadPoints[nearest + 1];
            }
        }
        return roadPoints[nearest];
    }
}
