// Stand-in for the Prime31 plug-ins: the game only imports their namespace.
namespace Prime31 {
	static class Namespace {
	}
}
