// Stand-in for the native recording library ocumen_piglet: writer, connector, reader and log queue.
//
// Record format (".ocumen", the same bytes go over TCP and to the callback writer):
//   header  = "OCUMENPG" (8 bytes), app version, stream version; a version is major, minor, patch
//             (u8 each) and build (i64), 11 bytes. The app version is this library's version_piglet,
//             the stream version its version_postal (the format itself).
//   record  = u32 size (bytes after this field), u8 kind, u64 user, i64 time (system µs), payload.
//   payload = the C layouts below, little-endian, as the bindings pass them:
//             FrameNumber, HeadsetPose and AdvancedEyeTrackingData: one struct;
//             lifetimes, object poses, collider geometries, collider poses, gizmos: u64 count, structs;
//             object geometry: u64 id, u64 nv, nv Vector3f32, u64 ni, ni i32;
//             image: ImageDescriptor, bytes; video frame: VideoFrameDescriptor, bytes (time = rendered_time);
//             generic descriptor: u32 id, u16 len, i32 type, u16 size_of, u64 entity, u16+cls, u16+prop;
//             generic data: u32 id, u64 n, n i64 times, n*size_of bytes (record time = first sample).
// A reader reads records as they are complete; a partial tail waits for the next read_incremental.
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <cstdarg>
#include <string>
#include <vector>
#include <map>
#include <set>
#include <deque>
#include <mutex>
#include <tuple>
#include <algorithm>
#include <stdexcept>
#include <unordered_map>
#include <chrono>
#include <errno.h>
#include <fcntl.h>
#include <unistd.h>
#include <poll.h>
#include <netdb.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <netinet/tcp.h>

// ---- layouts shared with the C# bindings (sequential, natural alignment) ----
struct Version { uint8_t major, minor, patch; int64_t build; };
struct LoggerConfiguration { int32_t log_level; uint32_t max_log_wait_ms; };
struct LogMessage { int32_t level; const char* message; const char* file; uint32_t line; };
struct Matrix4f32 { float m[16]; };
struct Point3f32 { float x, y, z; };
typedef Point3f32 Vector3f32;
struct Vector2f32 { float x, y; };
struct Rayf32 { Point3f32 origin; Vector3f32 direction; };
struct OptionRayf32 { Rayf32 t; uint8_t is_some; };
struct Optionf32 { float t; uint8_t is_some; };
struct Optionu32 { uint32_t t; uint8_t is_some; };
struct OptionVector2f32 { Vector2f32 t; uint8_t is_some; };
struct AdvancedPerEyeData { OptionRayf32 gaze_ray; uint8_t is_blinking; Optionf32 pupil_diameter; OptionVector2f32 position_guide; };
struct AdvancedEyeTrackingData { int64_t system_timestamp, device_timestamp; AdvancedPerEyeData left, right; Optionf32 convergence_distance; };
struct HeadsetPose { Matrix4f32 camera_to_world, left_view, left_projection, right_view, right_projection; };
struct UserAtTime { uint64_t user_id; int64_t time; };
struct UserInTimeRange { uint64_t user_id; int64_t first_inclusive, last_inclusive; };
struct FrameNumber { uint32_t x0; };
struct InstanceLifetime { uint64_t instance_id; uint8_t enabled; };  // C# bool: 1 byte in the pinned managed layout
struct ObjectPose { uint64_t object_id; Matrix4f32 local_to_world; };
struct SimpleGeometry { int32_t shape; Point3f32 p0, p1, p2; };
struct ColliderGeometry { uint64_t collider_id, object_id; SimpleGeometry geometry; };
struct ColliderPose { uint64_t collider_id; Matrix4f32 local_to_world; };
struct ColorRGB { uint8_t r, g, b; };
struct Gizmo3D { uint64_t gizmo_id; SimpleGeometry geometry; Matrix4f32 local_to_world; ColorRGB color; };
struct ObjectGeometry { uint64_t object_id; };
template <class T> struct Slice { T* data; uint64_t len; };
struct ObjectGeometryData { Slice<Vector3f32> vertices; Slice<int32_t> indices; };
struct FrameDimension { uint32_t width, height; };
struct ImageDescriptor { uint8_t track; int32_t format; FrameDimension dimensions; uint32_t image_data_length; };
struct ImageData { ImageDescriptor descriptor; Slice<uint8_t> data; };
struct FrameMeta { int32_t frame_type; uint32_t frame_id; Optionu32 depends_on; int64_t rendered_time; };
struct VideoFrameDescriptor { int32_t track, format; FrameDimension dimensions; FrameMeta common_meta; };
struct OptionVideoFrameDescriptor { VideoFrameDescriptor t; uint8_t is_some; };
struct Descriptor { uint16_t size_of; uint8_t unused1, unused2; uint32_t id; };
struct WellKnownTypedTrack { Descriptor descriptor; int32_t track_type; };
struct DescriptorRequestFFI { const char* cls; const char* prop; uint64_t entity_id, user; uint16_t len; int32_t well_known_type; };
struct RecordingInformation { int64_t duration, first, last; };

static_assert(sizeof(Version) == 16 && sizeof(LogMessage) == 32 && sizeof(Matrix4f32) == 64, "layout");
static_assert(sizeof(AdvancedPerEyeData) == 52 && sizeof(AdvancedEyeTrackingData) == 128, "layout");
static_assert(sizeof(HeadsetPose) == 320 && sizeof(InstanceLifetime) == 16 && sizeof(ObjectPose) == 72, "layout");
static_assert(sizeof(SimpleGeometry) == 40 && sizeof(ColliderGeometry) == 56 && sizeof(Gizmo3D) == 120, "layout");
static_assert(sizeof(ImageDescriptor) == 20 && sizeof(ImageData) == 40 && sizeof(FrameMeta) == 24, "layout");
static_assert(sizeof(VideoFrameDescriptor) == 40 && sizeof(OptionVideoFrameDescriptor) == 48, "layout");
static_assert(sizeof(Descriptor) == 8 && sizeof(WellKnownTypedTrack) == 12 && sizeof(DescriptorRequestFFI) == 40, "layout");
static_assert(offsetof(DescriptorRequestFFI, well_known_type) == 36 && offsetof(VideoFrameDescriptor, common_meta) == 16, "layout");

typedef void (*LogCallback)(LogMessage);
typedef void (*DataCallback)(Slice<uint8_t>);
typedef void (*TrackedWellKnownsInfoCallback)(const char*, const char*, uint64_t, uint64_t, void*);
typedef void (*ObjectGeometriesCallback)(ObjectGeometry, ObjectGeometryData, void*);
typedef void (*ImageCallback)(ImageData, void*);
typedef void (*VideoMetaCallback)(OptionVideoFrameDescriptor, void*);
typedef void (*VideoDataCallback)(VideoFrameDescriptor, Slice<uint8_t>, void*);

constexpr int32_t OK = 0, NULLPTR = 1, PANIC = 2, ERR = 3;  // Error
enum : int32_t { L_OFF, L_ERROR, L_WARN, L_INFO, L_DEBUG, L_TRACE };  // LogLevel
enum : int32_t { T_HEAD, T_FRAMES, T_GAZE, T_OBJECTS, T_COLLIDERS, T_IMAGES, T_GIZMOS, T_VIDEO };  // TrackedData
enum : uint8_t { R_FRAME = 1, R_HEADSET, R_GAZE, R_LIFETIME, R_OBJPOSE, R_OBJGEOM, R_COLGEOM, R_COLPOSE,
                 R_GIZMO, R_IMAGE, R_VIDEO, R_GDESC, R_GDATA };
enum : int32_t { WK_UNKNOWN = 0, WK_F32 = 1 };
enum : int32_t { F_INIT = 1, F_KEY = 2 };

static const Version kPiglet = {0, 4, 2, 20231108};
static const Version kPostal = {0, 2, 1, 20231020};
static const char kMagic[8] = {'O', 'C', 'U', 'M', 'E', 'N', 'P', 'G'};
static const size_t kHeaderSize = 8 + 11 + 11;

// ---- log queue ----
struct Msg { int32_t level; std::string text; uint32_t line; };
static std::mutex g_log_mx;
static int32_t g_log_level = L_OFF;
static std::deque<Msg> g_log;

static void logf(int32_t level, uint32_t line, const char* fmt, ...) {
    std::lock_guard<std::mutex> lk(g_log_mx);
    if (level > g_log_level || level == L_OFF) return;
    char buf[512];
    va_list ap; va_start(ap, fmt); vsnprintf(buf, sizeof buf, fmt, ap); va_end(ap);
    if (g_log.size() >= 10000) g_log.pop_front();  // nobody drains: keep the newest
    g_log.push_back({level, buf, line});
}
#define LOG(level, ...) logf(level, __LINE__, __VA_ARGS__)

// A recording that cannot be read or written (bad magic, malformed record, failed write): answered as Error.
struct Failure : std::runtime_error { using std::runtime_error::runtime_error; };

// Runs an entry point: bad data becomes Error, any other C++ exception Panic; both are logged and
// none crosses into the runtime.
template <class F> static int32_t guarded(const char* fn, F&& f) {
    try { return f(); }
    catch (const Failure& e) { LOG(L_ERROR, "%s: %s", fn, e.what()); return ERR; }
    catch (const std::exception& e) { LOG(L_ERROR, "%s: %s", fn, e.what()); return PANIC; }
    catch (...) { LOG(L_ERROR, "%s: unknown failure", fn); return PANIC; }
}

// ---- live handles (a destroyed or foreign pointer answers an error instead of crashing) ----
enum HandleKind { H_WRITER = 1, H_CONNECTOR, H_READER, H_FILES };
static std::mutex g_h_mx;
static std::map<void*, int> g_handles;
static void reg(void* p, int kind) { std::lock_guard<std::mutex> lk(g_h_mx); g_handles[p] = kind; }
static void unreg(void* p) { std::lock_guard<std::mutex> lk(g_h_mx); g_handles.erase(p); }
template <class T> static T* get(void* p, int kind) {
    std::lock_guard<std::mutex> lk(g_h_mx);
    auto it = g_handles.find(p);
    return it != g_handles.end() && it->second == kind ? (T*)p : nullptr;
}

// ---- byte helpers ----
struct Out {
    std::string s;
    template <class T> Out& put(const T& v) { s.append((const char*)&v, sizeof v); return *this; }
    Out& raw(const void* p, size_t n) { if (n) s.append((const char*)p, n); return *this; }
    Out& str(const std::string& v) { put((uint16_t)v.size()); return raw(v.data(), v.size()); }
};
struct In {
    const char* p; size_t n, i = 0;
    void need(size_t k) { if (n - i < k) throw Failure("malformed record"); }
    template <class T> T get() { need(sizeof(T)); T v; memcpy(&v, p + i, sizeof v); i += sizeof v; return v; }
    const char* take(size_t k) { need(k); const char* q = p + i; i += k; return q; }
    std::string str() { uint16_t k = get<uint16_t>(); return std::string(take(k), k); }
    std::string rest() { size_t k = n - i; return std::string(take(k), k); }
    template <class T> std::vector<T> arr(uint64_t k) {
        if (k > (n - i) / sizeof(T)) throw Failure("malformed record");
        std::vector<T> v(k); if (k) memcpy(v.data(), take(k * sizeof(T)), k * sizeof(T)); return v;
    }
};

static std::string header_bytes() {
    Out o; o.raw(kMagic, 8);
    for (const Version& v : {kPiglet, kPostal}) o.put(v.major).put(v.minor).put(v.patch).put(v.build);
    return o.s;
}

static bool split_host_port(const std::string& uri, std::string& host, std::string& port) {
    size_t c = uri.rfind(':');
    if (c == std::string::npos || c == 0 || c + 1 == uri.size() || uri.find('/') != std::string::npos) return false;
    host = uri.substr(0, c); port = uri.substr(c + 1);
    return port.find_first_not_of("0123456789") == std::string::npos && port.size() <= 5;
}

static void set_nonblocking(int fd) { fcntl(fd, F_SETFL, fcntl(fd, F_GETFL, 0) | O_NONBLOCK); }

static std::string peer_name(const sockaddr_storage& a) {
    char h[INET6_ADDRSTRLEN] = "?"; int port = 0;
    if (a.ss_family == AF_INET) { auto* s = (const sockaddr_in*)&a; inet_ntop(AF_INET, &s->sin_addr, h, sizeof h); port = ntohs(s->sin_port); }
    else if (a.ss_family == AF_INET6) { auto* s = (const sockaddr_in6*)&a; inet_ntop(AF_INET6, &s->sin6_addr, h, sizeof h); port = ntohs(s->sin6_port); }
    return std::string(h) + ":" + std::to_string(port);
}

static void make_parent_dirs(const std::string& path) {
    for (size_t i = path.find('/', 1); i != std::string::npos; i = path.find('/', i + 1))
        mkdir(path.substr(0, i).c_str(), 0777);  // existing directories answer EEXIST, fine
}

// ================================ writer ================================
struct Client { int fd; size_t sent; std::string peer; };
struct Writer {
    enum { FILE_OUT, NET, CALLBACK } mode;
    std::string target;
    FILE* file = nullptr;
    int listen_fd = -1;
    std::vector<Client> clients;
    std::string history;        // NET: every byte so far, a new reader gets it all
    DataCallback callback = nullptr;
    std::string pending;        // CALLBACK: bytes not yet handed over
    std::map<std::tuple<std::string, std::string, uint64_t, uint64_t>, Descriptor> descs;
    std::map<uint32_t, std::pair<uint16_t, uint64_t>> desc_by_id;  // id -> size_of, user
    uint64_t records = 0, bytes = 0;
};

static void emit(Writer* w, const std::string& b) {
    w->bytes += b.size();
    if (w->mode == Writer::FILE_OUT) {
        if (fwrite(b.data(), 1, b.size(), w->file) != b.size()) throw Failure("write to " + w->target + " failed");
    } else if (w->mode == Writer::NET) w->history += b;
    else w->pending += b;
}

static int32_t put_record(Writer* w, uint8_t kind, uint64_t user, int64_t time, const std::string& payload) {
    Out o; o.put((uint32_t)(1 + 8 + 8 + payload.size())).put(kind).put(user).put(time);
    o.s += payload;
    emit(w, o.s);
    w->records++;
    return OK;
}

// Accepts waiting readers (non-blocking), sends what each has not got yet, drops closed ones.
static void writer_net_io(Writer* w) {
    for (;;) {
        sockaddr_storage a; socklen_t al = sizeof a;
        int fd = accept(w->listen_fd, (sockaddr*)&a, &al);
        if (fd < 0) break;
        set_nonblocking(fd);
        int one = 1; setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
        w->clients.push_back({fd, 0, peer_name(a)});
        LOG(L_INFO, "reader %s connected to %s, sending %zu bytes recorded so far", w->clients.back().peer.c_str(),
            w->target.c_str(), w->history.size());
    }
    for (size_t i = 0; i < w->clients.size();) {
        Client& c = w->clients[i];
        bool gone = false;
        char scratch[256];
        ssize_t r = recv(c.fd, scratch, sizeof scratch, MSG_DONTWAIT);
        if (r == 0 || (r < 0 && errno != EAGAIN && errno != EWOULDBLOCK)) gone = true;
        while (!gone && c.sent < w->history.size()) {
            ssize_t s = send(c.fd, w->history.data() + c.sent, w->history.size() - c.sent, MSG_NOSIGNAL | MSG_DONTWAIT);
            if (s > 0) c.sent += (size_t)s;
            else if (s < 0 && (errno == EAGAIN || errno == EWOULDBLOCK)) break;
            else gone = true;
        }
        if (gone) {
            LOG(L_INFO, "reader %s disconnected from %s", c.peer.c_str(), w->target.c_str());
            close(c.fd);
            w->clients.erase(w->clients.begin() + i);
        } else i++;
    }
}

static void writer_io(Writer* w) {
    if (w->mode == Writer::FILE_OUT) fflush(w->file);
    else if (w->mode == Writer::NET) writer_net_io(w);
    else if (!w->pending.empty()) {
        std::string b; b.swap(w->pending);
        w->callback(Slice<uint8_t>{(uint8_t*)&b[0], b.size()});
    }
}

static int32_t open_writer(void** context, Writer* w) {
    emit(w, header_bytes());
    reg(w, H_WRITER);
    *context = w;
    return OK;
}

template <class T> static int32_t write_slice(void* ctx, UserAtTime u, Slice<T> s, uint8_t kind, const char* fn) {
    return guarded(fn, [&] {
        Writer* w = get<Writer>(ctx, H_WRITER);
        if (!w || (!s.data && s.len)) return NULLPTR;
        if (!s.len) return OK;  // nothing changed this frame: nothing to store
        Out o; o.put(s.len).raw(s.data, s.len * sizeof(T));
        return put_record(w, kind, u.user_id, u.time, o.s);
    });
}

template <class T> static int32_t write_one(void* ctx, UserAtTime u, const T* d, uint8_t kind, const char* fn) {
    return guarded(fn, [&] {
        Writer* w = get<Writer>(ctx, H_WRITER);
        if (!w || !d) return NULLPTR;
        return put_record(w, kind, u.user_id, u.time, std::string((const char*)d, sizeof(T)));
    });
}

// ================================ store (what a reader has read) ================================
template <class T> struct Timed { uint64_t user; int64_t time; T v; };
struct ObjGeom { uint64_t id; std::vector<Vector3f32> vertices; std::vector<int32_t> indices; };
struct Img { ImageDescriptor d; std::string data; };
struct Vid { VideoFrameDescriptor d; std::string data; };
struct GDesc {
    std::string cls, prop; uint64_t entity, user; uint16_t len; int32_t type; uint16_t size_of; uint32_t id;
    std::vector<std::pair<int64_t, std::string>> samples;
};

struct Store {
    std::vector<Timed<FrameNumber>> frames;
    std::vector<Timed<HeadsetPose>> headset;
    std::vector<Timed<AdvancedEyeTrackingData>> gaze;
    std::vector<Timed<InstanceLifetime>> lifetimes;
    std::vector<Timed<ObjectPose>> object_poses;
    std::vector<Timed<ObjGeom>> object_geoms;
    std::vector<Timed<ColliderGeometry>> collider_geoms;
    std::vector<Timed<ColliderPose>> collider_poses;
    std::vector<Timed<Gizmo3D>> gizmos;
    std::vector<Timed<Img>> images;
    std::vector<Timed<Vid>> videos;
    std::vector<GDesc> descs;  // reader-side id = index + 1 (files read together can reuse writer ids)
    std::set<uint64_t> users;
    std::map<uint64_t, std::set<int32_t>> kinds;
    bool any = false; int64_t first = 0, last = 0;
    void seen(uint64_t user, int64_t t, int32_t kind) {
        users.insert(user);
        if (kind >= 0) kinds[user].insert(kind);
        if (!any || t < first) first = t;
        if (!any || t > last) last = t;
        any = true;
    }
};

// ================================ connector ================================
struct Source {
    std::string name; bool net = false; int fd = -1; FILE* mirror = nullptr;
    std::string buf; size_t pos = 0; bool header = false, eof = false;
    Version app{}, stream{};
    std::unordered_map<uint32_t, uint32_t> ids;  // writer descriptor id -> store id
};
struct Connector { std::vector<Source> sources; Store store; };
struct Reader { Connector* connector; };
struct Files { std::vector<std::string> paths; };

static Version read_version(In& in) {
    Version v{}; v.major = in.get<uint8_t>(); v.minor = in.get<uint8_t>(); v.patch = in.get<uint8_t>(); v.build = in.get<int64_t>();
    return v;
}

// Takes in what has arrived (non-blocking for sockets, to the current end for files); a socket's
// bytes also go to the mirror. Parses the header once it is complete.
static void pump(Source& s) {
    char chunk[65536];
    while (!s.eof) {
        ssize_t r = s.net ? recv(s.fd, chunk, sizeof chunk, MSG_DONTWAIT) : read(s.fd, chunk, sizeof chunk);
        if (r > 0) {
            s.buf.append(chunk, (size_t)r);
            if (s.mirror) { fwrite(chunk, 1, (size_t)r, s.mirror); fflush(s.mirror); }
            continue;
        }
        if (r < 0 && (errno == EAGAIN || errno == EWOULDBLOCK)) break;
        if (r < 0 && errno == EINTR) continue;
        if (s.net) { s.eof = true; LOG(L_INFO, "stream %s ended", s.name.c_str()); }
        break;  // a file: at its current end (it may still grow)
    }
    if (!s.header && s.buf.size() - s.pos >= kHeaderSize) {
        if (memcmp(s.buf.data() + s.pos, kMagic, 8) != 0) throw Failure(s.name + " is not an ocumen recording");
        In in{s.buf.data() + s.pos + 8, kHeaderSize - 8};
        s.app = read_version(in); s.stream = read_version(in);
        s.pos += kHeaderSize; s.header = true;
        LOG(L_DEBUG, "%s: headers ready, app %d.%d.%d, stream %d.%d.%d", s.name.c_str(), s.app.major, s.app.minor,
            s.app.patch, s.stream.major, s.stream.minor, s.stream.patch);
    }
}

static void parse_record(Store& st, Source& src, uint8_t kind, uint64_t user, int64_t time, In& in) {
    switch (kind) {
    case R_FRAME: st.frames.push_back({user, time, in.get<FrameNumber>()}); st.seen(user, time, T_FRAMES); break;
    case R_HEADSET: st.headset.push_back({user, time, in.get<HeadsetPose>()}); st.seen(user, time, T_HEAD); break;
    case R_GAZE: st.gaze.push_back({user, time, in.get<AdvancedEyeTrackingData>()}); st.seen(user, time, T_GAZE); break;
#define MANY(K, TYPE, VEC, TRACKED) \
    case K: for (auto& x : in.arr<TYPE>(in.get<uint64_t>())) st.VEC.push_back({user, time, x}); st.seen(user, time, TRACKED); break;
    MANY(R_LIFETIME, InstanceLifetime, lifetimes, T_OBJECTS)
    MANY(R_OBJPOSE, ObjectPose, object_poses, T_OBJECTS)
    MANY(R_COLGEOM, ColliderGeometry, collider_geoms, T_COLLIDERS)
    MANY(R_COLPOSE, ColliderPose, collider_poses, T_COLLIDERS)
    MANY(R_GIZMO, Gizmo3D, gizmos, T_GIZMOS)
#undef MANY
    case R_OBJGEOM: {
        ObjGeom g; g.id = in.get<uint64_t>();
        g.vertices = in.arr<Vector3f32>(in.get<uint64_t>());
        g.indices = in.arr<int32_t>(in.get<uint64_t>());
        st.object_geoms.push_back({user, time, std::move(g)}); st.seen(user, time, T_OBJECTS); break;
    }
    case R_IMAGE: {
        Img m; m.d = in.get<ImageDescriptor>(); m.data = in.rest();
        st.images.push_back({user, time, std::move(m)}); st.seen(user, time, T_IMAGES); break;
    }
    case R_VIDEO: {
        Vid v; v.d = in.get<VideoFrameDescriptor>(); v.data = in.rest();
        st.videos.push_back({user, time, std::move(v)}); st.seen(user, time, T_VIDEO); break;
    }
    case R_GDESC: {
        GDesc d; uint32_t wid = in.get<uint32_t>();
        d.len = in.get<uint16_t>(); d.type = in.get<int32_t>(); d.size_of = in.get<uint16_t>(); d.entity = in.get<uint64_t>();
        d.cls = in.str(); d.prop = in.str(); d.user = user;
        uint32_t id = 0;
        for (auto& e : st.descs)
            if (e.cls == d.cls && e.prop == d.prop && e.entity == d.entity && e.user == d.user && e.size_of == d.size_of) id = e.id;
        if (!id) { d.id = id = (uint32_t)st.descs.size() + 1; st.descs.push_back(std::move(d)); }
        src.ids[wid] = id;
        st.users.insert(user);
        break;
    }
    case R_GDATA: {
        uint32_t wid = in.get<uint32_t>();
        auto it = src.ids.find(wid);
        if (it == src.ids.end()) throw Failure("generic data for an undeclared descriptor in " + src.name);
        GDesc& d = st.descs[it->second - 1];
        std::vector<int64_t> times = in.arr<int64_t>(in.get<uint64_t>());
        if (d.size_of && times.size() > (in.n - in.i) / d.size_of) throw Failure("malformed record");
        for (int64_t t : times) { d.samples.push_back({t, std::string(in.take(d.size_of), d.size_of)}); st.seen(d.user, t, -1); }
        break;
    }
    default: LOG(L_WARN, "%s: skipping record of unknown kind %d", src.name.c_str(), kind);
    }
}

// Moves every complete record of every source into the store.
static void read_incremental(Connector* c) {
    for (Source& s : c->sources) {
        pump(s);
        if (!s.header) continue;
        size_t n = 0;
        while (s.buf.size() - s.pos >= 4) {
            uint32_t size; memcpy(&size, s.buf.data() + s.pos, 4);
            if (size < 17) throw Failure("malformed record in " + s.name);
            if (s.buf.size() - s.pos - 4 < size) break;  // the rest has not arrived yet
            In in{s.buf.data() + s.pos + 4, size};
            uint8_t kind = in.get<uint8_t>(); uint64_t user = in.get<uint64_t>(); int64_t time = in.get<int64_t>();
            parse_record(c->store, s, kind, user, time, in);
            s.pos += 4 + size; n++;
        }
        if (s.pos > (1 << 20) && s.pos * 2 > s.buf.size()) { s.buf.erase(0, s.pos); s.pos = 0; }
        if (n) LOG(L_TRACE, "%s: read %zu records", s.name.c_str(), n);
    }
}

static int32_t open_file_source(Source& s, const std::string& path) {
    s.name = path;
    s.fd = open(path.c_str(), O_RDONLY);
    if (s.fd < 0) { LOG(L_ERROR, "cannot open recording %s: %s", path.c_str(), strerror(errno)); return ERR; }
    try { pump(s); }
    catch (const Failure& e) { LOG(L_ERROR, "%s", e.what()); return ERR; }
    return OK;
}

static void close_source(Source& s) {
    if (s.fd >= 0) close(s.fd);
    if (s.mirror) fclose(s.mirror);
    s.fd = -1; s.mirror = nullptr;
}

static int32_t finish_connector(void** context, Connector* c, int32_t rc) {
    if (rc != OK) { for (auto& s : c->sources) close_source(s); delete c; return rc; }
    reg(c, H_CONNECTOR);
    *context = c;
    return OK;
}

// ================================ queries ================================
template <class T> static bool in_range(const Timed<T>& x, const UserInTimeRange& r) {
    return x.user == r.user_id && x.time >= r.first_inclusive && x.time <= r.last_inclusive;
}
// Every record in the range, in time order.
template <class T> static std::vector<T> all_in(const std::vector<Timed<T>>& v, const UserInTimeRange& r) {
    std::vector<const Timed<T>*> hit;
    for (auto& x : v) if (in_range(x, r)) hit.push_back(&x);
    std::stable_sort(hit.begin(), hit.end(), [](auto* a, auto* b) { return a->time < b->time; });
    std::vector<T> out;
    for (auto* x : hit) out.push_back(x->v);
    return out;
}
// Per instance the latest record in the range (the later one on equal times), by instance id.
template <class T, class K> static std::vector<const T*> latest_in(const std::vector<Timed<T>>& v, const UserInTimeRange& r, K key) {
    std::map<uint64_t, const Timed<T>*> best;
    for (auto& x : v)
        if (in_range(x, r)) { auto& b = best[key(x.v)]; if (!b || x.time >= b->time) b = &x; }
    std::vector<const T*> out;
    for (auto& kv : best) out.push_back(&kv.second->v);
    return out;
}
template <class T, class K> static std::vector<T> latest_copy(const std::vector<Timed<T>>& v, const UserInTimeRange& r, K key) {
    std::vector<T> out;
    for (auto* p : latest_in(v, r, key)) out.push_back(*p);
    return out;
}

static Reader* reader_of(void* ctx) {
    Reader* r = get<Reader>(ctx, H_READER);
    if (r && !get<Connector>(r->connector, H_CONNECTOR)) {
        LOG(L_ERROR, "reader used after its connector was destroyed");
        return nullptr;
    }
    return r;
}

// Runs a slice query: the reader and callback must exist; the callback gets the slice once.
template <class E, class Q> static int32_t slice_query(void* ctx, void (*cb)(Slice<E>, void*), void* ud, const char* fn, Q q) {
    return guarded(fn, [&] {
        Reader* r = reader_of(ctx);
        if (!r || !cb) return NULLPTR;
        std::vector<E> v = q(r->connector->store);
        cb(Slice<E>{v.data(), v.size()}, ud);
        return OK;
    });
}

static GDesc* find_desc(Store& st, Descriptor d) {
    if (d.id == 0 || d.id > st.descs.size() || st.descs[d.id - 1].size_of != d.size_of) {
        LOG(L_ERROR, "unknown descriptor %u (size %u)", d.id, d.size_of);
        return nullptr;
    }
    return &st.descs[d.id - 1];
}

static Descriptor desc_of(const GDesc& g) { Descriptor d{}; d.size_of = g.size_of; d.id = g.id; return d; }

// Video frames of a user and track, not counting init packets, in time order.
static std::vector<const Vid*> video_track(Store& st, uint64_t user, int32_t track) {
    std::vector<const Timed<Vid>*> hit;
    for (auto& x : st.videos)
        if (x.user == user && x.v.d.track == track && x.v.d.common_meta.frame_type != F_INIT) hit.push_back(&x);
    std::stable_sort(hit.begin(), hit.end(), [](auto* a, auto* b) { return a->time < b->time; });
    std::vector<const Vid*> out;
    for (auto* x : hit) out.push_back(&x->v);
    return out;
}
// Index of the latest frame at or before t, or -1.
static long frame_at(const std::vector<const Vid*>& frames, int64_t t) {
    long k = -1;
    for (size_t i = 0; i < frames.size(); i++) if (frames[i]->d.common_meta.rendered_time <= t) k = (long)i;
    return k;
}
static void give_frame(VideoDataCallback cb, const Vid* v, void* ud) {
    cb(v->d, Slice<uint8_t>{(uint8_t*)v->data.data(), v->data.size()}, ud);
}

// ================================ entry points ================================
extern "C" {

void init_logging(LoggerConfiguration config) {
    {
        std::lock_guard<std::mutex> lk(g_log_mx);
        g_log_level = config.log_level < L_OFF ? L_OFF : config.log_level > L_TRACE ? L_TRACE : config.log_level;
    }
    LOG(L_INFO, "logging initialised at level %d", config.log_level);
}

// Hands every queued message to f, oldest first; a null f drops them.
void process_log_messages(LogCallback f) {
    std::deque<Msg> taken;
    { std::lock_guard<std::mutex> lk(g_log_mx); taken.swap(g_log); }
    if (!f) return;
    const char* file = strrchr(__FILE__, '/') ? strrchr(__FILE__, '/') + 1 : __FILE__;
    for (auto& m : taken) f(LogMessage{m.level, m.text.c_str(), file, m.line});
}

// The bindings check this against their own hash; the static_asserts above pin the layouts it stands for.
uint64_t api_guard() { return 4492893810624299415ULL; }
Version version_piglet() { return kPiglet; }
Version version_postal() { return kPostal; }

// Column by column, as Matrix4f32.From: the translation sits in m12..m14.
Matrix4f32 math_matrix4_from_translation(float x, float y, float z) {
    Matrix4f32 m{};
    m.m[0] = m.m[5] = m.m[10] = m.m[15] = 1.0f;
    m.m[12] = x; m.m[13] = y; m.m[14] = z;
    return m;
}

// ---- writer ----
int32_t world_writer_from_uri(void** context, const char* uri) {
    return guarded(__func__, [&] {
        if (!context || !uri) return NULLPTR;
        std::string u = uri, host, port;
        Writer* w = new Writer();
        w->target = u;
        if (split_host_port(u, host, port)) {
            w->mode = Writer::NET;
            addrinfo hints{}, *res = nullptr;
            hints.ai_family = AF_UNSPEC; hints.ai_socktype = SOCK_STREAM; hints.ai_flags = AI_PASSIVE;
            int g = getaddrinfo(host.c_str(), port.c_str(), &hints, &res);
            if (g != 0) { LOG(L_ERROR, "cannot resolve %s: %s", uri, gai_strerror(g)); delete w; return ERR; }
            int fd = socket(res->ai_family, SOCK_STREAM, 0), one = 1;
            setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
            if (fd < 0 || bind(fd, res->ai_addr, res->ai_addrlen) != 0 || listen(fd, 8) != 0) {
                LOG(L_ERROR, "cannot listen on %s: %s", uri, strerror(errno));
                if (fd >= 0) close(fd);
                freeaddrinfo(res); delete w; return ERR;
            }
            freeaddrinfo(res);
            set_nonblocking(fd);
            w->listen_fd = fd;
            LOG(L_INFO, "writer opened: listening for readers on %s", uri);
        } else {
            w->mode = Writer::FILE_OUT;
            make_parent_dirs(u);
            w->file = fopen(uri, "wb");
            if (!w->file) { LOG(L_ERROR, "cannot create recording %s: %s", uri, strerror(errno)); delete w; return ERR; }
            LOG(L_INFO, "writer opened: recording to file %s", uri);
        }
        return open_writer(context, w);
    });
}

int32_t world_writer_from_callback(void** context, DataCallback callback) {
    return guarded(__func__, [&] {
        if (!context || !callback) return NULLPTR;
        Writer* w = new Writer();
        w->mode = Writer::CALLBACK; w->callback = callback; w->target = "callback";
        LOG(L_INFO, "writer opened: handing bytes to a callback");
        return open_writer(context, w);
    });
}

int32_t world_writer_handle_io(void* context) {
    return guarded(__func__, [&] {
        Writer* w = get<Writer>(context, H_WRITER);
        if (!w) return NULLPTR;
        writer_io(w);
        return OK;
    });
}

int32_t world_writer_flush(void* context) {
    return guarded(__func__, [&] {
        Writer* w = get<Writer>(context, H_WRITER);
        if (!w) return NULLPTR;
        writer_io(w);
        LOG(L_DEBUG, "writer %s flushed (%llu records, %llu bytes)", w->target.c_str(),
            (unsigned long long)w->records, (unsigned long long)w->bytes);
        return OK;
    });
}

int32_t world_writer_destroy(void** context) {
    return guarded(__func__, [&] {
        Writer* w = context ? get<Writer>(*context, H_WRITER) : nullptr;
        if (!w) return NULLPTR;
        unreg(w);
        *context = nullptr;
        writer_io(w);
        if (w->mode == Writer::FILE_OUT) fclose(w->file);
        if (w->mode == Writer::NET) {
            // Give connected readers up to a second to take the tail, then close.
            auto until = std::chrono::steady_clock::now() + std::chrono::seconds(1);
            for (;;) {
                std::vector<pollfd> waiting;
                for (auto& c : w->clients) if (c.sent < w->history.size()) waiting.push_back({c.fd, POLLOUT, 0});
                auto left = std::chrono::duration_cast<std::chrono::milliseconds>(until - std::chrono::steady_clock::now()).count();
                if (waiting.empty() || left <= 0) break;
                poll(waiting.data(), waiting.size(), (int)left);
                writer_net_io(w);
            }
            for (auto& c : w->clients) { shutdown(c.fd, SHUT_WR); close(c.fd); }
            close(w->listen_fd);
        }
        LOG(L_INFO, "writer %s closed: %llu records, %llu bytes", w->target.c_str(),
            (unsigned long long)w->records, (unsigned long long)w->bytes);
        delete w;
        return OK;
    });
}

int32_t world_writer_frame_number(void* c, UserAtTime u, FrameNumber* d) { return write_one(c, u, d, R_FRAME, __func__); }
int32_t world_writer_headset_pose(void* c, UserAtTime u, HeadsetPose* d) { return write_one(c, u, d, R_HEADSET, __func__); }
int32_t world_writer_advanced_gaze(void* c, UserAtTime u, AdvancedEyeTrackingData* d) { return write_one(c, u, d, R_GAZE, __func__); }
int32_t world_writer_instance_lifetime(void* c, UserAtTime u, Slice<InstanceLifetime> s) { return write_slice(c, u, s, R_LIFETIME, __func__); }
int32_t world_writer_object_poses(void* c, UserAtTime u, Slice<ObjectPose> s) { return write_slice(c, u, s, R_OBJPOSE, __func__); }
int32_t world_writer_collider_geometries(void* c, UserAtTime u, Slice<ColliderGeometry> s) { return write_slice(c, u, s, R_COLGEOM, __func__); }
int32_t world_writer_collider_poses(void* c, UserAtTime u, Slice<ColliderPose> s) { return write_slice(c, u, s, R_COLPOSE, __func__); }
int32_t world_writer_gizmos_3d(void* c, UserAtTime u, Slice<Gizmo3D> s) { return write_slice(c, u, s, R_GIZMO, __func__); }

int32_t world_writer_object_geometry(void* context, UserAtTime u, ObjectGeometry obj, Slice<Vector3f32> vertices, Slice<int32_t> indices) {
    return guarded(__func__, [&] {
        Writer* w = get<Writer>(context, H_WRITER);
        if (!w || (!vertices.data && vertices.len) || (!indices.data && indices.len)) return NULLPTR;
        for (uint64_t i = 0; i < indices.len; i++)
            if (indices.data[i] < 0 || (uint64_t)indices.data[i] >= vertices.len) {
                LOG(L_ERROR, "object %llu: index %d outside its %llu vertices", (unsigned long long)obj.object_id,
                    indices.data[i], (unsigned long long)vertices.len);
                return ERR;
            }
        Out o; o.put(obj.object_id).put(vertices.len).raw(vertices.data, vertices.len * sizeof(Vector3f32))
             .put(indices.len).raw(indices.data, indices.len * sizeof(int32_t));
        return put_record(w, R_OBJGEOM, u.user_id, u.time, o.s);
    });
}

int32_t world_writer_image(void* context, UserAtTime u, ImageDescriptor* image, Slice<uint8_t> data) {
    return guarded(__func__, [&] {
        Writer* w = get<Writer>(context, H_WRITER);
        if (!w || !image || (!data.data && data.len)) return NULLPTR;
        if (image->image_data_length != data.len) {
            LOG(L_ERROR, "image of %u bytes announced, %llu given", image->image_data_length, (unsigned long long)data.len);
            return ERR;
        }
        Out o; o.put(*image).raw(data.data, data.len);
        return put_record(w, R_IMAGE, u.user_id, u.time, o.s);
    });
}

int32_t world_writer_video_frame(void* context, uint64_t user_id, VideoFrameDescriptor* frame, Slice<uint8_t> data) {
    return guarded(__func__, [&] {
        Writer* w = get<Writer>(context, H_WRITER);
        if (!w || !frame || (!data.data && data.len)) return NULLPTR;
        Out o; o.put(*frame).raw(data.data, data.len);
        return put_record(w, R_VIDEO, user_id, frame->common_meta.rendered_time, o.s);
    });
}

// One descriptor per class, property, entity and user; asking again answers the same one.
int32_t world_writer_generic_descriptor(void* context, DescriptorRequestFFI req, Descriptor* out) {
    return guarded(__func__, [&] {
        Writer* w = get<Writer>(context, H_WRITER);
        if (!w || !out || !req.cls || !req.prop) return NULLPTR;
        uint32_t size = (uint32_t)req.len * (req.well_known_type == WK_F32 ? 4u : 1u);
        if (req.len == 0 || size > 0xFFFF || (req.well_known_type != WK_F32 && req.well_known_type != WK_UNKNOWN)) {
            LOG(L_ERROR, "invalid descriptor request %s.%s (len %u, type %d)", req.cls, req.prop, req.len, req.well_known_type);
            return ERR;
        }
        auto key = std::make_tuple(std::string(req.cls), std::string(req.prop), req.entity_id, req.user);
        auto it = w->descs.find(key);
        if (it != w->descs.end()) {
            if (it->second.size_of != size) { LOG(L_ERROR, "descriptor %s.%s asked again with another size", req.cls, req.prop); return ERR; }
            *out = it->second;
            return OK;
        }
        Descriptor d{}; d.size_of = (uint16_t)size; d.id = (uint32_t)w->descs.size() + 1;
        Out o; o.put(d.id).put(req.len).put(req.well_known_type).put(d.size_of).put(req.entity_id).str(req.cls).str(req.prop);
        put_record(w, R_GDESC, req.user, 0, o.s);
        w->descs[key] = d;
        w->desc_by_id[d.id] = {d.size_of, req.user};
        LOG(L_DEBUG, "generic track %s.%s of entity %llu declared as %u", req.cls, req.prop, (unsigned long long)req.entity_id, d.id);
        *out = d;
        return OK;
    });
}

int32_t world_writer_generic_data(void* context, Descriptor d, Slice<int64_t> times, const void* data) {
    return guarded(__func__, [&] {
        Writer* w = get<Writer>(context, H_WRITER);
        if (!w || (!times.data && times.len) || (!data && times.len)) return NULLPTR;
        auto it = w->desc_by_id.find(d.id);
        if (it == w->desc_by_id.end() || it->second.first != d.size_of) {
            LOG(L_ERROR, "generic data for unknown descriptor %u", d.id);
            return ERR;
        }
        if (!times.len) return OK;
        Out o; o.put(d.id).put(times.len).raw(times.data, times.len * 8).raw(data, times.len * d.size_of);
        return put_record(w, R_GDATA, it->second.second, times.data[0], o.s);
    });
}

// ---- multiple files ----
int32_t multiple_files_new(void** context) {
    if (!context) return NULLPTR;
    Files* f = new Files();
    reg(f, H_FILES);
    *context = f;
    return OK;
}
int32_t multiple_files_add_file(void* context, const char* source) {
    Files* f = get<Files>(context, H_FILES);
    if (!f || !source) return NULLPTR;
    f->paths.push_back(source);
    return OK;
}
int32_t multiple_files_destroy(void** context) {
    Files* f = context ? get<Files>(*context, H_FILES) : nullptr;
    if (!f) return NULLPTR;
    unreg(f); delete f; *context = nullptr;
    return OK;
}

// ---- connector ----
int32_t world_connector_from_file(void** context, const char* uri) {
    return guarded(__func__, [&] {
        if (!context || !uri) return NULLPTR;
        Connector* c = new Connector();
        c->sources.resize(1);
        int32_t rc = open_file_source(c->sources[0], uri);
        if (rc == OK) LOG(L_INFO, "reader opened: file %s", uri);
        return finish_connector(context, c, rc);
    });
}

int32_t world_connector_from_multiple_files(void** context, void* sources) {
    return guarded(__func__, [&] {
        Files* f = get<Files>(sources, H_FILES);
        if (!context || !f) return NULLPTR;
        if (f->paths.empty()) { LOG(L_ERROR, "no files given to read"); return ERR; }
        Connector* c = new Connector();
        c->sources.resize(f->paths.size());
        int32_t rc = OK;
        for (size_t i = 0; i < f->paths.size() && rc == OK; i++) rc = open_file_source(c->sources[i], f->paths[i]);
        if (rc == OK) LOG(L_INFO, "reader opened: %zu files as one recording", f->paths.size());
        return finish_connector(context, c, rc);
    });
}

// Connects to a writer listening on HOST:PORT; what arrives is also written to mirror_copy.
int32_t world_connector_from_network(void** context, const char* uri, const char* mirror_copy) {
    return guarded(__func__, [&] {
        if (!context || !uri) return NULLPTR;
        std::string host, port;
        if (!split_host_port(uri, host, port)) { LOG(L_ERROR, "%s is not HOST:PORT", uri); return ERR; }
        addrinfo hints{}, *res = nullptr;
        hints.ai_family = AF_UNSPEC; hints.ai_socktype = SOCK_STREAM;
        int g = getaddrinfo(host.c_str(), port.c_str(), &hints, &res);
        if (g != 0) { LOG(L_ERROR, "cannot resolve %s: %s", uri, gai_strerror(g)); return ERR; }
        int fd = socket(res->ai_family, SOCK_STREAM, 0), err = 0;
        if (fd < 0) err = errno;
        else {
            set_nonblocking(fd);
            if (connect(fd, res->ai_addr, res->ai_addrlen) != 0) {
                err = errno;
                if (err == EINPROGRESS) {
                    pollfd p{fd, POLLOUT, 0};
                    socklen_t l = sizeof err;
                    if (poll(&p, 1, 3000) == 1) getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &l);
                    else err = ETIMEDOUT;
                }
            }
        }
        freeaddrinfo(res);
        if (err) {
            LOG(L_ERROR, "cannot connect to %s: %s", uri, strerror(err));
            if (fd >= 0) close(fd);
            return ERR;
        }
        Connector* c = new Connector();
        c->sources.resize(1);
        Source& s = c->sources[0];
        s.name = uri; s.net = true; s.fd = fd;
        if (mirror_copy && *mirror_copy) {
            make_parent_dirs(mirror_copy);
            s.mirror = fopen(mirror_copy, "wb");
            if (!s.mirror) { LOG(L_ERROR, "cannot create mirror %s: %s", mirror_copy, strerror(errno)); return finish_connector(context, c, ERR); }
        }
        LOG(L_INFO, "reader opened: stream %s%s%s", uri, s.mirror ? ", mirrored to " : "", s.mirror ? mirror_copy : "");
        pump(s);
        return finish_connector(context, c, OK);
    });
}

int32_t world_connector_destroy(void** context) {
    return guarded(__func__, [&] {
        Connector* c = context ? get<Connector>(*context, H_CONNECTOR) : nullptr;
        if (!c) return NULLPTR;
        unreg(c);
        for (auto& s : c->sources) close_source(s);
        delete c;
        *context = nullptr;
        return OK;
    });
}

int32_t world_connector_connection_state(void* context, int32_t* state) {
    return guarded(__func__, [&] {
        Connector* c = get<Connector>(context, H_CONNECTOR);
        if (!c || !state) return NULLPTR;
        bool ready = true;
        for (auto& s : c->sources) { pump(s); ready = ready && s.header; }
        *state = ready ? 1 : 0;
        return OK;
    });
}

static int32_t connector_version(void* context, Version* v, bool stream, const char* fn) {
    return guarded(fn, [&] {
        Connector* c = get<Connector>(context, H_CONNECTOR);
        if (!c || !v) return NULLPTR;
        Source& s = c->sources[0];
        pump(s);
        if (!s.header) { LOG(L_WARN, "%s: headers not ready yet", s.name.c_str()); return ERR; }
        *v = stream ? s.stream : s.app;
        return OK;
    });
}
int32_t world_connector_app_version(void* context, Version* v) { return connector_version(context, v, false, __func__); }
int32_t world_connector_stream_version(void* context, Version* v) { return connector_version(context, v, true, __func__); }

// Readable when every source has its headers and was written in this library's stream format
// (same major, a minor not newer than ours).
int32_t world_connector_check_compatible(void* context) {
    return guarded(__func__, [&] {
        Connector* c = get<Connector>(context, H_CONNECTOR);
        if (!c) return NULLPTR;
        for (auto& s : c->sources) {
            pump(s);
            if (!s.header) { LOG(L_WARN, "%s: headers not ready yet", s.name.c_str()); return ERR; }
            if (s.stream.major != kPostal.major || s.stream.minor > kPostal.minor) {
                LOG(L_ERROR, "%s: stream version %d.%d.%d cannot be read by %d.%d.%d", s.name.c_str(), s.stream.major,
                    s.stream.minor, s.stream.patch, kPostal.major, kPostal.minor, kPostal.patch);
                return ERR;
            }
        }
        return OK;
    });
}

// ---- reader ----
int32_t world_reader_from_connector(void** context, void* connector) {
    return guarded(__func__, [&] {
        Connector* c = get<Connector>(connector, H_CONNECTOR);
        if (!context || !c) return NULLPTR;
        read_incremental(c);
        Reader* r = new Reader{c};
        reg(r, H_READER);
        *context = r;
        return OK;
    });
}

int32_t world_reader_destroy(void** context) {
    Reader* r = context ? get<Reader>(*context, H_READER) : nullptr;
    if (!r) return NULLPTR;
    unreg(r); delete r; *context = nullptr;
    return OK;
}

int32_t world_reader_read_incremental(void* context) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r) return NULLPTR;
        read_incremental(r->connector);
        return OK;
    });
}

int32_t world_reader_list_users(void* context, void (*cb)(Slice<uint64_t>, void*), void* ud) {
    return slice_query(context, cb, ud, __func__, [](Store& st) { return std::vector<uint64_t>(st.users.begin(), st.users.end()); });
}

int32_t world_reader_tracked_data(void* context, void (*cb)(Slice<int32_t>, void*), uint64_t user, void* ud) {
    return slice_query(context, cb, ud, __func__, [&](Store& st) {
        auto it = st.kinds.find(user);
        return it == st.kinds.end() ? std::vector<int32_t>() : std::vector<int32_t>(it->second.begin(), it->second.end());
    });
}

int32_t world_reader_tracked_well_knowns(void* context, void (*cb)(Slice<WellKnownTypedTrack>, void*), uint64_t user, void* ud) {
    return slice_query(context, cb, ud, __func__, [&](Store& st) {
        std::vector<WellKnownTypedTrack> v;
        for (auto& d : st.descs) if (d.user == user) v.push_back({desc_of(d), d.type});
        return v;
    });
}

int32_t world_reader_tracked_well_knowns_info(void* context, Descriptor d, uint64_t user, TrackedWellKnownsInfoCallback cb, void* ud) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || !cb) return NULLPTR;
        GDesc* g = find_desc(r->connector->store, d);
        if (!g) return ERR;
        if (g->user != user) { LOG(L_ERROR, "descriptor %u is not tracked for user %llu", d.id, (unsigned long long)user); return ERR; }
        cb(g->cls.c_str(), g->prop.c_str(), g->entity, g->user, ud);
        return OK;
    });
}

int32_t world_reader_latest_frame_numbers_for(void* c, UserInTimeRange m, void (*cb)(Slice<FrameNumber>, void*), void* ud) {
    return slice_query(c, cb, ud, __func__, [&](Store& st) { return all_in(st.frames, m); });
}
int32_t world_reader_latest_headset_poses_for(void* c, UserInTimeRange m, void (*cb)(Slice<HeadsetPose>, void*), void* ud) {
    return slice_query(c, cb, ud, __func__, [&](Store& st) { return all_in(st.headset, m); });
}
int32_t world_reader_latest_advanced_gaze_for(void* c, UserInTimeRange m, void (*cb)(Slice<AdvancedEyeTrackingData>, void*), void* ud) {
    return slice_query(c, cb, ud, __func__, [&](Store& st) { return all_in(st.gaze, m); });
}
int32_t world_reader_latest_instance_lifetime_for(void* c, UserInTimeRange m, void (*cb)(Slice<InstanceLifetime>, void*), void* ud) {
    return slice_query(c, cb, ud, __func__, [&](Store& st) { return latest_copy(st.lifetimes, m, [](auto& x) { return x.instance_id; }); });
}
int32_t world_reader_latest_object_poses_for(void* c, UserInTimeRange m, void (*cb)(Slice<ObjectPose>, void*), void* ud) {
    return slice_query(c, cb, ud, __func__, [&](Store& st) { return latest_copy(st.object_poses, m, [](auto& x) { return x.object_id; }); });
}
int32_t world_reader_latest_collider_geometries_for(void* c, UserInTimeRange m, void (*cb)(Slice<ColliderGeometry>, void*), void* ud) {
    return slice_query(c, cb, ud, __func__, [&](Store& st) { return latest_copy(st.collider_geoms, m, [](auto& x) { return x.collider_id; }); });
}
int32_t world_reader_latest_collider_poses_for(void* c, UserInTimeRange m, void (*cb)(Slice<ColliderPose>, void*), void* ud) {
    return slice_query(c, cb, ud, __func__, [&](Store& st) { return latest_copy(st.collider_poses, m, [](auto& x) { return x.collider_id; }); });
}
int32_t world_reader_latest_gizmos_3d_for(void* c, UserInTimeRange m, void (*cb)(Slice<Gizmo3D>, void*), void* ud) {
    return slice_query(c, cb, ud, __func__, [&](Store& st) { return latest_copy(st.gizmos, m, [](auto& x) { return x.gizmo_id; }); });
}

// One call per object: its latest geometry in the range.
int32_t world_reader_latest_object_geometries_for(void* context, UserInTimeRange m, ObjectGeometriesCallback cb, void* ud) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || !cb) return NULLPTR;
        for (const ObjGeom* g : latest_in(r->connector->store.object_geoms, m, [](auto& x) { return x.id; })) {
            ObjectGeometryData d{{(Vector3f32*)g->vertices.data(), g->vertices.size()}, {(int32_t*)g->indices.data(), g->indices.size()}};
            cb(ObjectGeometry{g->id}, d, ud);
        }
        return OK;
    });
}

// The latest image of the track in the range, if there is one.
int32_t world_reader_image(void* context, UserInTimeRange m, uint8_t track, ImageCallback cb, void* ud) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || !cb) return NULLPTR;
        const Timed<Img>* best = nullptr;
        for (auto& x : r->connector->store.images)
            if (in_range(x, m) && x.v.d.track == track && (!best || x.time >= best->time)) best = &x;
        if (best) cb(ImageData{best->v.d, {(uint8_t*)best->v.data.data(), best->v.data.size()}}, ud);
        return OK;
    });
}

// The descriptor of the frame shown at the time (the latest at or before it), or none.
int32_t world_reader_video_frames_meta(void* context, UserAtTime m, int32_t track, VideoMetaCallback cb, void* ud) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || !cb) return NULLPTR;
        auto frames = video_track(r->connector->store, m.user_id, track);
        long k = frame_at(frames, m.time);
        OptionVideoFrameDescriptor o{};
        if (k >= 0) { o.t = frames[k]->d; o.is_some = 1; }
        cb(o, ud);
        return OK;
    });
}

// What a decoder needs for the frame at the time: the last key frame up to it and the frames after it.
int32_t world_reader_video_frames(void* context, UserAtTime m, int32_t track, VideoDataCallback cb, void* ud) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || !cb) return NULLPTR;
        auto frames = video_track(r->connector->store, m.user_id, track);
        long k = frame_at(frames, m.time), start = k;
        while (start > 0 && frames[start]->d.common_meta.frame_type != F_KEY) start--;
        for (long i = start; k >= 0 && i <= k; i++) give_frame(cb, frames[i], ud);
        return OK;
    });
}

int32_t world_reader_video_frame_single_only(void* context, UserAtTime m, int32_t track, VideoDataCallback cb, void* ud) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || !cb) return NULLPTR;
        auto frames = video_track(r->connector->store, m.user_id, track);
        long k = frame_at(frames, m.time);
        if (k >= 0) give_frame(cb, frames[k], ud);
        return OK;
    });
}

// The track's latest init packet (codec set-up), whatever its time.
int32_t world_reader_video_frame_init_packet(void* context, uint64_t user, int32_t track, VideoDataCallback cb, void* ud) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || !cb) return NULLPTR;
        const Timed<Vid>* best = nullptr;
        for (auto& x : r->connector->store.videos)
            if (x.user == user && x.v.d.track == track && x.v.d.common_meta.frame_type == F_INIT && (!best || x.time >= best->time)) best = &x;
        if (best) give_frame(cb, &best->v, ud);
        return OK;
    });
}

int32_t world_reader_generic_descriptor(void* context, const char* cls, const char* prop, uint64_t id, uint64_t user, Descriptor* out) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || !cls || !prop || !out) return NULLPTR;
        for (auto& d : r->connector->store.descs)
            if (d.cls == cls && d.prop == prop && d.entity == id && d.user == user) { *out = desc_of(d); return OK; }
        LOG(L_ERROR, "no generic track %s.%s for entity %llu of user %llu", cls, prop, (unsigned long long)id, (unsigned long long)user);
        return ERR;
    });
}

// Samples of the track in [first, last], in time order.
static std::vector<const std::pair<int64_t, std::string>*> samples_in(GDesc& g, int64_t first, int64_t last) {
    std::vector<const std::pair<int64_t, std::string>*> v;
    for (auto& s : g.samples) if (s.first >= first && s.first <= last) v.push_back(&s);
    std::stable_sort(v.begin(), v.end(), [](auto* a, auto* b) { return a->first < b->first; });
    return v;
}

int32_t world_reader_generic_count(void* context, Descriptor d, int64_t first, int64_t last, uint32_t* count) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || !count) return NULLPTR;
        GDesc* g = find_desc(r->connector->store, d);
        if (!g) return ERR;
        *count = (uint32_t)samples_in(*g, first, last).size();
        return OK;
    });
}

// Fills as many samples as the times slice holds: times[i] and size_of bytes at data + i*size_of.
int32_t world_reader_generic_data(void* context, Descriptor d, int64_t first, int64_t last, Slice<int64_t> times, void* data) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || (!times.data && times.len)) return NULLPTR;
        GDesc* g = find_desc(r->connector->store, d);
        if (!g) return ERR;
        auto v = samples_in(*g, first, last);
        size_t n = std::min<size_t>(v.size(), times.len);
        if (n && !data) return NULLPTR;
        for (size_t i = 0; i < n; i++) {
            times.data[i] = v[i]->first;
            memcpy((char*)data + i * g->size_of, v[i]->second.data(), g->size_of);
        }
        return OK;
    });
}

int32_t world_reader_recording_information(void* context, RecordingInformation* info) {
    return guarded(__func__, [&] {
        Reader* r = reader_of(context);
        if (!r || !info) return NULLPTR;
        Store& st = r->connector->store;
        info->first = st.first; info->last = st.last; info->duration = st.last - st.first;
        return OK;
    });
}

}  // extern "C"
