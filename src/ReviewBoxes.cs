/*
 * Fills a screen area with physics boxes for a note's review. One box fewer than the note has
 * cards waits in a frozen row along the top, and earlier reviews lie loose inside a three-sided
 * wall. Load builds the wall and both sets of boxes from a shared pool. Drop releases the row from
 * its right end, one box per call, and Explode removes the wall and flings every loose box. Start
 * must run before Load, since the pool, camera and collider are set there, and Unload returns
 * every box to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

public class ReviewBoxes : MonoBehaviour
{
    [SerializeField] private Rigidbody2D reviewPrefab;
    private Camera camera;

    [Range(0, 1)] [SerializeField]
    private float leftEdgePercent;
    [SerializeField] private float paddingPixels;

    [SerializeField] private float percentMax;
    [SerializeField] private Vector2 forceRange;
    [SerializeField] private Vector2 torqueRange;
    [SerializeField] private float maxFillPercent;
    [SerializeField] private int maxObjects;
    private ObjectPool<Rigidbody2D> pool;
    
    [SerializeField] private float forceAngleRange;

    /// <summary>
    /// An orthographic camera sees a world height of twice its size, and the width scales that by
    /// the screen's aspect. For example, size 5 on a 1920x1080 screen gives 10 by about 17.8.
    /// </summary>
    public float ScreenHeight => camera.orthographicSize * 2;
    public float ScreenWidth => ScreenHeight * Screen.width / Screen.height;

    // Start is called before the first frame update
    void Start()
    {
        // GenerateCollider reuses the collider, rect and point buffer on every call.
        edge = GetComponent<EdgeCollider2D>();
        rect = new Rect();
        points = new Vector2[4];
        camera = Camera.main;

        // Pool has no collection check and caps at maxObjects; get clears the velocities a reused
        // body kept, and release hides the object and strips any ReviewGrenade so reused boxes
        // start plain and at rest.
        pool = new ObjectPool<Rigidbody2D>(() =>
            {
                return Instantiate(reviewPrefab, Vector3.zero, Quaternion.identity);
            },
            item =>
            {
                item.gameObject.SetActive(true);
                item.velocity = Vector2.zero;
                item.angularVelocity = 0f;
            }, 
            item =>
            {
                item.gameObject.SetActive(false);
                var grenade = item.GetComponent<ReviewGrenade>();
                if (grenade != null)
                    grenade.Cleanup();
            }, 
            item =>
            {
                Destroy(item.gameObject);
            }, false, maxObjects, maxObjects);
    }

    /// <summary>
    /// Row boxes still waiting to drop, in left-to-right order. Drop takes from the end, so the
    /// leftmost box, which holds the grenade, falls last.
    /// </summary>
    private List<Rigidbody2D> itemsToReview = new List<Rigidbody2D>();
    /// <summary>
    /// Boxes that are loose in the physics world: past reviews from Load and every box Drop has
    /// released. Explode acts on these only.
    /// </summary>
    private List<Rigidbody2D> reviewedItems = new List<Rigidbody2D>();

    /// <summary>
    /// Both lists are emptied after release so a later Load starts from nothing. The pool's release
    /// step hides each box and strips its grenade.
    /// </summary>
    public void Unload()
    {
        foreach (var item in itemsToReview)
            pool.Release(item);
        itemsToReview.Clear();
        
        foreach (var item in reviewedItems)
            pool.Release(item);
        reviewedItems.Clear();
    }

    public void Load(IO.Swagger.Model.Note note, bool loadPast = true)
    {
        // The wall and rect are rebuilt first because every size and position below is measured
        // against rect, which follows the current screen size.
        GenerateCollider();

        // Review.
        int total = note.Cards.Count - 1;
        // Fewer than two cards leaves no row box to show, so nothing is loaded and the lists stay
        // as they were.
        if (total < 1)
            return;
        
        // Container size.
        float boxSize = rect.width / total;
        
        // Get past review data.
        int pastReviewCount = Mathf.Min(note.Reviews.Count, maxObjects - total);
        float itemCount = pastReviewCount + total;
        
        float emptySpace = rect.width * rect.height - boxSize * total;
        // This is the share of the free area that itemCount squares of side percentMax * boxSize
        // would cover. For example, percentMax 0.5 and boxSize 2 give squares of area 1, so 20
        // items over 40 units gives 0.5.
        float percent = percentMax * boxSize * percentMax * boxSize * itemCount / emptySpace;

        float newPercentMax = percentMax; 
        // Limit.
        if (percent > maxFillPercent)
        {
            // Solves the same ratio for the scale that makes it equal maxFillPercent, which
            // shrinks every box when too many reviews would crowd the area. In the example, a
            // limit of 0.25 gives sqrt(0.25 * 40 / (4 * 20)), about 0.35.
            newPercentMax = Mathf.Sqrt(maxFillPercent * emptySpace /(boxSize * boxSize * itemCount));
        }
        
        
        float size = newPercentMax * boxSize;
        
        // Distribute past review.
        float moveSpeed = total - 1;
        if (moveSpeed == 0)
            moveSpeed = 1;

        // Row spacing that puts the first box at xMin and the last at xMax - size. For example,
        // width 10, size 1 and five boxes step by 2.25. A single box divides by 1 instead of 0.
        float moveRange = (rect.width - size) / moveSpeed;

        if (loadPast)
        {
            for (var i = 0; i < pastReviewCount; i++)
            {
                // Past boxes start at random spots inset by one box size from each edge and fall
                // under physics from there.
                var position = new Vector2(UnityEngine.Random.Range(rect.xMin + size, rect.xMax - size), UnityEngine.Random.Range(rect.yMin + size, rect.yMax - size));

                var instantiate = pool.Get();
                instantiate.transform.position = position;
                instantiate.transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
                instantiate.transform.localScale = new Vector3(size, size, 1);
                instantiate.transform.SetParent(transform);

                reviewedItems.Add(instantiate);

                instantiate.isKinematic = false;
                instantiate.simulated = true;
            }    
        }
        
        // Load current review.
        for (int i = 0; i < total; i++)
        {
            // The row sits one box size below the top of the rect. Its boxes stay kinematic and
            // unsimulated until Drop frees them.
            var position = new Vector2(rect.xMin + moveRange * i, rect.yMax - size);
            var instantiate = pool.Get();
            
            instantiate.transform.position = position;
            instantiate.transform.rotation = Quaternion.identity;
            instantiate.transform.localScale = new Vector3(size, size, 1);
            instantiate.transform.SetParent(transform);

            itemsToReview.Add(instantiate);
            
            instantiate.isKinematic = true;
            instantiate.simulated = false;

            // The grenade goes on the leftmost row box, which Drop releases last. It is added only
            // when there is at least one other box for it to hit.
            if (i == 0 && total + pastReviewCount > 1)
                instantiate.gameObject.AddComponent<ReviewGrenade>().reviewBoxes = this;
        }
    }

    public void Drop()
    {
        // No more items to be reviewed.
        if (itemsToReview.Count == 0)
            return;
        // Takes the rightmost waiting box and moves it to the loose list before giving it physics.
        var instantiate = itemsToReview[^1];
        itemsToReview.RemoveAt(itemsToReview.Count - 1);

        reviewedItems.Add(instantiate);

        instantiate.isKinematic = false;
        instantiate.simulated = true;

        // The impulse points straight down (-90 degrees), tilted by up to forceAngleRange either
        // way. Strength and spin are random within the two ranges, whose x is the lower bound and
        // y the upper.
        float angle = UnityEngine.Random.Range(-90.0f - forceAngleRange, -90.0f + forceAngleRange) * Mathf.Deg2Rad;

        Vector2 direction = new Vector2(
            Mathf.Cos(angle),
            Mathf.Sin(angle)
        );
        
        instantiate.AddForce(direction 
            * UnityEngine.Random.Range(forceRange.x, forceRange.y), ForceMode2D.Impulse);
        instantiate.AddTorque(UnityEngine.Random.Range(torqueRange.x, torqueRange.y), ForceMode2D.Impulse);
    }

    private Rect rect;
    private Vector2[] points;
    private EdgeCollider2D edge;
    
    [SerializeField] private float epxlosionDelay;
    [SerializeField] private Vector2 explosionForceRange;
    [SerializeField] private Vector2 epxlosionTorqueRange;

    private void GenerateCollider()
    {
        // Corners of the area in screen pixels. The left side starts at leftEdgePercent of the
        // width, and paddingPixels are taken off every edge. For example, a width of 1920, 0.5 and
        // padding 20 give x from 980 to 1900.
        var p0 = camera.ScreenToWorldPoint(new Vector2(leftEdgePercent * Screen.width + paddingPixels, paddingPixels));
        var p1 = camera.ScreenToWorldPoint(new Vector2(Screen.width - paddingPixels, Screen.height - paddingPixels));

        rect = new Rect(p0, p1 - p0);
        // The four points run top-left, bottom-left, bottom-right, top-right, so the edge collider
        // walls the left, bottom and right sides and leaves the top open.
        points[0] = new Vector2(rect.xMin, rect.yMax);
        points[1] = new Vector2(rect.xMin, rect.yMin);
        points[2] = new Vector2(rect.xMax, rect.yMin);
        points[3] = new Vector2(rect.xMax, rect.yMax);
        edge.points = points;
        // Re-enables the wall in case an earlier Explode turned it off.
        edge.enabled = true;
    }

    public void Explode()
    {
        // Removing the wall lets the flung boxes leave the area.
        edge.enabled = false;
        
        foreach (var instantiate in reviewedItems)
        {
            instantiate.isKinematic = false;
            instantiate.simulated = true;

            // Boxes are aimed up and to the left at 135 degrees, tilted by forceAngleRange. Row
            // boxes not yet dropped are not in reviewedItems, so they stay in place.
            float angle = UnityEngine.Random.Range(135.0f - forceAngleRange, 135.0f + forceAngleRange) * Mathf.Deg2Rad;

            Vector2 direction = new Vector2(
                Mathf.Cos(angle),
                Mathf.Sin(angle)
            );
            
            instantiate.AddForce(direction 
                                 * UnityEngine.Random.Range(explosionForceRange.x, explosionForceRange.y), ForceMode2D.Impulse);
            instantiate.AddTorque(UnityEngine.Random.Range(epxlosionTorqueRange.x, epxlosionTorqueRange.y), ForceMode2D.Impulse);
        }   
    }
}
