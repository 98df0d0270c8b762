using UnityEngine;

/// <summary>
/// Flutters inside a box in local space. Leaving the box starts a turn, and re-entering it ends
/// turning or centering.
/// </summary>
public class PauseButterfly : MonoBehaviour {

	private Transform trans;
	private float angle;
	private Vector2 direction;
	private bool turning;
	private bool angleraise; // Angle (Radians) is raising/lowering
	private bool centering; // Steering towards centre
	private float anglelimit; // Don't stop turning until we reach this angle
	private bool checkanglelimit; // We've passed the angle limit at least once
	
	void Start () {
		animation["Take 001"].speed = 1.8f;
		trans = transform;
		angle = Random.Range(0, Mathf.PI * 2f);
		// Y uses -sin, so angle is measured with local y flipped; speed is 0.6 units per second.
		// Facing follows the sign of cos: the right half of the circle gets yaw 240, the left half
		// 60.
		direction = new Vector2(Mathf.Cos(angle) * 0.6f, Mathf.Sin(angle) * -0.6f);
		if(angle <= Mathf.PI * 0.5f || angle >= Mathf.PI * 1.5f){
			trans.localEulerAngles = new Vector3(325, 240, 0);
		}else{
			trans.localEulerAngles = new Vector3(325, 60, 0);
		}
	}
	
	void FixedUpdate () {
		if(centering){
			// Move
			trans.Translate(direction.x * Time.fixedDeltaTime, direction.y * Time.fixedDeltaTime, 0);
			
			// Angle Management
			direction = new Vector2( 0.7106628f-trans.localPosition.x, trans.localPosition.y+1.1625713f); // Direction to butterfly's centre position
			// direction.y is y + 1.1625713, the negated offset to the centre, matching the -sin
			// convention so Atan2 gives a heading in the same frame.
			angle = Mathf.Repeat(Mathf.Atan2(direction.y, direction.x), 2f*Mathf.PI);
			if(trans.localPosition.x > -0.1422424 && trans.localPosition.x < 1.563568 && trans.localPosition.y > -1.612588 && trans.localPosition.y < -0.7125546){
				// Stop turning & centering, turn in a random direction somewhat towards the middle
				turning = false;
				centering = false;
				angle = Mathf.Repeat(angle + Random.Range(-0.5236f, 0.5236f), 2f*Mathf.PI);
			}
			direction = new Vector2(Mathf.Cos(angle) * 0.6f, Mathf.Sin(angle) * -0.6f);
			if(angle <= Mathf.PI * 0.5f || angle >= Mathf.PI * 1.5f){
				trans.localEulerAngles = new Vector3(325, 240, 0);
			}else{
				trans.localEulerAngles = new Vector3(325, 60, 0);
			}
		}else if(turning){
			// Move
			trans.Translate(direction.x * Time.fixedDeltaTime, direction.y * Time.fixedDeltaTime, 0);
			
			// Angle Management
			if(angleraise){
				angle = Mathf.Repeat(angle + 3.3f*Time.fixedDeltaTime, 2f*Mathf.PI);
				// The turn starts with angle equal to anglelimit, so it only drops below after
				// wrapping past 2π; rising back above it means nearly a full circle, about 1.9 s
				// at 3.3 rad/s.
				if(angle < anglelimit){
					checkanglelimit = true;
				}
				if(checkanglelimit && angle > anglelimit){
					// Ready to stop turning, begin centering
					centering = true;
					direction = new Vector2( 0.7106628f-trans.localPosition.x, trans.localPosition.y+1.1625713f); // Direction to butterfly's centre position
					angle = Mathf.Repeat(Mathf.Atan2(direction.y, direction.x), 2f*Mathf.PI);
				}
				if(trans.localPosition.x > -0.1422424 && trans.localPosition.x < 1.563568 && trans.localPosition.y > -1.612588 && trans.localPosition.y < -0.7125546){
					// Stop turning & centering, turn in a random direction somewhat towards the middle
					turning = false;
					centering = false;
					angle = Mathf.Repeat(angle + Random.Range(-0.5236f, 0.5236f), 2f*Mathf.PI);
				}
				
				direction = new Vector2(Mathf.Cos(angle) * 0.6f, Mathf.Sin(angle) * -0.6f);
				if(angle <= Mathf.PI * 0.5f || angle >= Mathf.PI * 1.5f){
					trans.localEulerAngles = new Vector3(325, 240, 0);
				}else{
					trans.localEulerAngles = new Vector3(325, 60, 0);
				}
			}else{
				// Mirror of the raising case: first wrap past 0, then fall back below the limit.
				angle = Mathf.Repeat(angle - 3.3f*Time.fixedDeltaTime, 2f*Mathf.PI);
				if(angle > anglelimit){
					checkanglelimit = true;
				}
				if(checkanglelimit && angle < anglelimit){
					// Ready to stop turning, begin centering
					centering = true;
					direction = new Vector2( 0.7106628f-trans.localPosition.x, trans.localPosition.y+1.1625713f); // Direction to butterfly's centre position
					angle = Mathf.Repeat(Mathf.Atan2(direction.y, direction.x), 2f*Mathf.PI);
				}
				if(trans.localPosition.x > -0.1422424 && trans.localPosition.x < 1.563568 && trans.localPosition.y > -1.612588 && trans.localPosition.y < -0.7125546){
					// Stop turning & centering, turn in a random direction somewhat towards the middle
					turning = false;
					centering = false;
					angle = Mathf.Repeat(angle + Random.Range(-0.5236f, 0.5236f), 2f*Mathf.PI);
				}
				
				direction = new Vector2(Mathf.Cos(angle) * 0.6f, Mathf.Sin(angle) * -0.6f);
				if(angle <= Mathf.PI * 0.5f || angle >= Mathf.PI * 1.5f){
					trans.localEulerAngles = new Vector3(325, 240, 0);
				}else{
					trans.localEulerAngles = new Vector3(325, 60, 0);
				}
			}
		}else{
			// Move
			trans.Translate(direction.x * Time.fixedDeltaTime, direction.y * Time.fixedDeltaTime, 0);
			
			// Angle Management
			if(trans.localPosition.x <= -0.1422424 || trans.localPosition.x >= 1.563568 || trans.localPosition.y <= -1.612588 || trans.localPosition.y >= -0.7125546){
				turning = true;
				// Integer Range excludes the max, giving 0 or 1 at even odds.
				angleraise = (Random.Range(0, 2) == 0);
				// Kept clear of 0 and 2π so the wrapped angle can still cross it both ways.
				anglelimit = Mathf.Max(Mathf.Min(angle, 6.17f), 0.12f);
				checkanglelimit = false;
			}else if(Random.Range(0, 25) == 0){
				angle = Mathf.Repeat(angle + Random.Range(-0.5236f, 0.5236f), 2f*Mathf.PI);
				direction = new Vector2(Mathf.Cos(angle) * 0.6f, Mathf.Sin(angle) * -0.6f);
				if(angle <= Mathf.PI * 0.5f || angle >= Mathf.PI * 1.5f){
					trans.localEulerAngles = new Vector3(325, 240, 0);
				}else{
					trans.localEulerAngles = new Vector3(325, 60, 0);
				}
			}
		}
	}
}
