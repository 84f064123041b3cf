/* Stand-in of the native UnityTrackpadPlugin: no device is read; each getter returns what the
   device side (the player or a test) last set through the setters below, and the device side can
   ask whether the program has the plug-in started. */
static float magnification, panX, panY, mouseScrollY;
static int running;

void StartTrackpadPlugin(void) { running = 1; }
void StopTrackpadPlugin(void) { running = 0; }
float GetMagnificationDelta(void) { return magnification; }
float GetPanDeltaX(void) { return panX; }
float GetPanDeltaY(void) { return panY; }
float GetMouseScrollDeltaY(void) { return mouseScrollY; }

void SetMagnificationDelta(float value) { magnification = value; }
void SetPanDelta(float x, float y) { panX = x; panY = y; }
void SetMouseScrollDeltaY(float value) { mouseScrollY = value; }
int IsTrackpadPluginRunning(void) { return running; }
