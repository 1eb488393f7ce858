// Stand-in for the native filter library ocumen_runtime: a two-algorithm pipeline (blink, gaze velocity) computed from the samples it is run on.
/*
  Pipeline definition (the UTF-8 string given to om_pipeline_executor_create): one algorithm per
  line (';' also ends a line), '#' starts a comment, blank lines are skipped:
      <algorithm> [key=value ...]
  e.g. "blink; gaze_velocity saccade_threshold=40"

  Each run (om_pipeline_executor_run) replaces every algorithm's results with one entry per
  eye-tracking sample given, in input order, timed by the sample's system timestamp.

  blink: a sample "sees" the eyes when an eye has a gaze ray or reports blinking; on other samples
  (tracking lost) the entries are invalid and count as open eyes.
      is_blinking  bool  both eyes report blinking
      closed_eyes  u8    eyes reporting blinking (0..2)
      blink_count  u32   blinks begun in this run up to the sample (one open at the first sample counts)
      duration_ms  f32   time since the current blink began, 0 while open
  gaze_velocity [saccade_threshold=<deg/s>, default 30]: combined gaze = mean of the valid eyes'
  unit directions, turned to world by the camera_to_world rotations of the frames just before and
  after the sample, blended by time (one side only: that frame; no frames: head space).
      velocity     f32   degrees per second between this and the previous sample's combined gaze
      interval_us  u32   microseconds since the previous sample
      is_saccade   bool  velocity above saccade_threshold
      eyes         u8    eyes combined (0..2), always valid
  velocity, interval_us and is_saccade are valid when this and the previous sample have a gaze and
  time went forward.

  Errors (FFIError): null pointer -> NullPointerPassed; empty definition, key without '=', unknown
  key, value not a number -> PipelineConfigRead; algorithm named twice, threshold <= 0 ->
  InvalidConfiguration; unknown algorithm (definition or query) -> AlgorithmNotFound; attribute the
  algorithm lacks -> MissingAttachments; attribute queried as another OutputType -> InvalidDowncast;
  time/validity slices shorter than the count written -> OutOfBounds; C++ exception -> UncaughtPanic.
*/
#include <algorithm>
#include <cmath>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <sstream>
#include <string>
#include <vector>

enum FFIError : int32_t {
    Ok = 0, PipelineConfigRead = 1, InvalidConfiguration = 22, AlgorithmNotFound = 17,
    MissingAttachments = 5, InvalidDowncast = 16, OutOfBounds = 14, NullPointerPassed = 9,
    UncaughtPanic = 18,
};
enum OutputType : int32_t { Void = 0, Bool = 1, U8 = 2, U32 = 3, F32 = 4, VecF32x32 = 5 };

// Layouts as the C# structs (sequential, default packing).
struct Optionf32 { float t; uint8_t is_some; };
struct Vec2 { float x, y; };
struct Vec3 { float x, y, z; };
struct Rayf32 { Vec3 origin, direction; };
struct OptionRayf32 { Rayf32 t; uint8_t is_some; };
struct OptionVector2f32 { Vec2 t; uint8_t is_some; };
struct AdvancedPerEyeData {
    OptionRayf32 gaze_ray; uint8_t is_blinking; Optionf32 pupil_diameter; OptionVector2f32 position_guide;
};
struct AdvancedEyeTrackingData {
    int64_t system_timestamp; int64_t device_timestamp;
    AdvancedPerEyeData left, right; Optionf32 convergence_distance;
};
struct FrameData { int64_t system_timestamp; float m[16]; };  // column-major camera_to_world
struct SliceFrameData { const FrameData* data; uint64_t len; };
struct SliceAdvancedEyeTrackingData { const AdvancedEyeTrackingData* data; uint64_t len; };
struct SliceMutSystemTimestamp { int64_t* data; uint64_t len; };
struct SliceMutBool { uint8_t* data; uint64_t len; };
struct VecFloatx32 { float x[32]; };
static_assert(sizeof(AdvancedPerEyeData) == 52 && sizeof(AdvancedEyeTrackingData) == 128, "layout");
static_assert(sizeof(FrameData) == 72 && sizeof(SliceFrameData) == 16, "layout");

struct Column { const char* name; OutputType type; std::vector<double> v; std::vector<uint8_t> ok; };
struct Algorithm { std::string name; double threshold; std::vector<int64_t> times; std::vector<Column> cols; };
struct Pipeline { std::vector<Algorithm> algorithms; };

static const char* const kBlinkCols[] = {"is_blinking", "closed_eyes", "blink_count", "duration_ms"};
static const OutputType kBlinkTypes[] = {Bool, U8, U32, F32};
static const char* const kVelocityCols[] = {"velocity", "interval_us", "is_saccade", "eyes"};
static const OutputType kVelocityTypes[] = {F32, U32, Bool, U8};

static void reset(Algorithm& a, size_t n) {
    bool blink = a.name == "blink";
    a.times.assign(n, 0);
    a.cols.clear();
    for (int i = 0; i < 4; ++i)
        a.cols.push_back({blink ? kBlinkCols[i] : kVelocityCols[i], blink ? kBlinkTypes[i] : kVelocityTypes[i],
                          std::vector<double>(n, 0.0), std::vector<uint8_t>(n, 0)});
}

static void set(Column& c, size_t i, double v, bool ok) { c.v[i] = v; c.ok[i] = ok ? 1 : 0; }

static void run_blink(Algorithm& a, const AdvancedEyeTrackingData* s, size_t n) {
    reset(a, n);
    bool was_closed = false;
    int64_t began = 0;
    uint32_t count = 0;
    for (size_t i = 0; i < n; ++i) {
        const AdvancedPerEyeData& l = s[i].left;
        const AdvancedPerEyeData& r = s[i].right;
        int closed = (l.is_blinking == 1) + (r.is_blinking == 1);
        bool seen = closed > 0 || l.gaze_ray.is_some == 1 || r.gaze_ray.is_some == 1;
        bool blinking = closed == 2;
        int64_t t = s[i].system_timestamp;
        if (blinking && !was_closed) { ++count; began = t; }
        was_closed = blinking;
        a.times[i] = t;
        set(a.cols[0], i, blinking, seen);
        set(a.cols[1], i, closed, seen);
        set(a.cols[2], i, count, seen);
        set(a.cols[3], i, blinking ? (t - began) / 1000.0 : 0.0, seen);
    }
}

static Vec3 rotate(const FrameData* f, Vec3 d) {
    const float* m = f->m;
    return {m[0] * d.x + m[4] * d.y + m[8] * d.z, m[1] * d.x + m[5] * d.y + m[9] * d.z,
            m[2] * d.x + m[6] * d.y + m[10] * d.z};
}

// Head-space direction to world: the frames just before and after t, blended by time.
static Vec3 to_world(const SliceFrameData& f, int64_t t, Vec3 d) {
    const FrameData *before = nullptr, *after = nullptr;
    for (uint64_t j = 0; j < f.len; ++j) {
        const FrameData* c = &f.data[j];
        if (c->system_timestamp <= t && (!before || c->system_timestamp >= before->system_timestamp)) before = c;
        if (c->system_timestamp > t && (!after || c->system_timestamp < after->system_timestamp)) after = c;
    }
    if (!before || !after) return before ? rotate(before, d) : after ? rotate(after, d) : d;
    Vec3 a = rotate(before, d), b = rotate(after, d);
    float w = float(t - before->system_timestamp) / float(after->system_timestamp - before->system_timestamp);
    return {a.x + (b.x - a.x) * w, a.y + (b.y - a.y) * w, a.z + (b.z - a.z) * w};
}

static bool normalize(Vec3& v) {
    double len = std::sqrt((double)v.x * v.x + (double)v.y * v.y + (double)v.z * v.z);
    if (!(len > 1e-9) || !std::isfinite(len)) return false;
    v = {float(v.x / len), float(v.y / len), float(v.z / len)};
    return true;
}

static void run_velocity(Algorithm& a, const AdvancedEyeTrackingData* s, size_t n, const SliceFrameData& frames) {
    reset(a, n);
    Vec3 prev{};
    bool prev_ok = false;
    for (size_t i = 0; i < n; ++i) {
        int64_t t = s[i].system_timestamp;
        a.times[i] = t;
        Vec3 sum{0, 0, 0};
        int eyes = 0;
        for (const AdvancedPerEyeData* e : {&s[i].left, &s[i].right}) {
            Vec3 d = e->gaze_ray.t.direction;
            if (e->gaze_ray.is_some == 1 && normalize(d)) { sum = {sum.x + d.x, sum.y + d.y, sum.z + d.z}; ++eyes; }
        }
        bool ok = eyes > 0 && normalize(sum);
        if (ok) { sum = to_world(frames, t, sum); ok = normalize(sum); }
        set(a.cols[3], i, ok ? eyes : 0, true);
        int64_t dt = i > 0 ? t - s[i - 1].system_timestamp : 0;
        bool moved = ok && prev_ok && dt > 0;
        double deg_per_s = 0.0;
        if (moved) {
            Vec3 c{prev.y * sum.z - prev.z * sum.y, prev.z * sum.x - prev.x * sum.z, prev.x * sum.y - prev.y * sum.x};
            double cross = std::sqrt((double)c.x * c.x + (double)c.y * c.y + (double)c.z * c.z);
            double dot = (double)prev.x * sum.x + (double)prev.y * sum.y + (double)prev.z * sum.z;
            deg_per_s = std::atan2(cross, dot) * 57.29577951308232 / (dt * 1e-6);
        }
        set(a.cols[0], i, deg_per_s, moved);
        set(a.cols[1], i, moved ? (double)std::min<int64_t>(dt, UINT32_MAX) : 0.0, moved);
        set(a.cols[2], i, deg_per_s > a.threshold, moved);
        prev = sum;
        prev_ok = ok;
    }
}

static FFIError parse(const char* text, Pipeline& p) {
    std::string def(text);
    for (char& c : def) if (c == ';') c = '\n';
    std::istringstream lines(def);
    std::string line;
    while (std::getline(lines, line)) {
        line = line.substr(0, line.find('#'));
        std::istringstream words(line);
        std::string name, word;
        if (!(words >> name)) continue;
        if (name != "blink" && name != "gaze_velocity") return AlgorithmNotFound;
        for (const Algorithm& a : p.algorithms) if (a.name == name) return InvalidConfiguration;
        Algorithm a{name, 30.0, {}, {}};
        while (words >> word) {
            size_t eq = word.find('=');
            if (eq == std::string::npos || name != "gaze_velocity" || word.substr(0, eq) != "saccade_threshold")
                return PipelineConfigRead;
            const char* value = word.c_str() + eq + 1;
            char* end = nullptr;
            a.threshold = std::strtod(value, &end);
            if (end == value || *end != '\0' || !std::isfinite(a.threshold)) return PipelineConfigRead;
            if (a.threshold <= 0) return InvalidConfiguration;
        }
        reset(a, 0);
        p.algorithms.push_back(a);
    }
    return p.algorithms.empty() ? PipelineConfigRead : Ok;
}

static Algorithm* find(void* handle, const char* name) {
    for (Algorithm& a : static_cast<Pipeline*>(handle)->algorithms) if (a.name == name) return &a;
    return nullptr;
}

extern "C" {

FFIError om_pipeline_executor_create(void** pipeline_executor_ptr, const char* pipeline_definition) {
    if (!pipeline_executor_ptr || !pipeline_definition) return NullPointerPassed;
    try {
        Pipeline* p = new Pipeline();
        FFIError e = parse(pipeline_definition, *p);
        if (e != Ok) { delete p; return e; }  // the caller's handle stays as it was (zero)
        *pipeline_executor_ptr = p;
        return Ok;
    } catch (...) { return UncaughtPanic; }
}

FFIError om_pipeline_executor_run(void* pipeline_executor_ptr, SliceFrameData frame_data,
                                  SliceAdvancedEyeTrackingData advanced_data) {
    if (!pipeline_executor_ptr || (!frame_data.data && frame_data.len) || (!advanced_data.data && advanced_data.len))
        return NullPointerPassed;
    try {
        for (Algorithm& a : static_cast<Pipeline*>(pipeline_executor_ptr)->algorithms) {
            if (a.name == "blink") run_blink(a, advanced_data.data, advanced_data.len);
            else run_velocity(a, advanced_data.data, advanced_data.len, frame_data);
        }
        return Ok;
    } catch (...) { return UncaughtPanic; }
}

FFIError om_pipeline_executor_destroy(void** pipeline_executor_ptr) {
    if (!pipeline_executor_ptr || !*pipeline_executor_ptr) return NullPointerPassed;
    delete static_cast<Pipeline*>(*pipeline_executor_ptr);
    *pipeline_executor_ptr = nullptr;
    return Ok;
}

FFIError om_pipeline_query_result_length(void* pipeline_executor_ptr, const char* algorithm, uint32_t* count_ptr) {
    if (!pipeline_executor_ptr || !algorithm || !count_ptr) return NullPointerPassed;
    *count_ptr = 0;
    Algorithm* a = find(pipeline_executor_ptr, algorithm);
    if (!a) return AlgorithmNotFound;
    *count_ptr = (uint32_t)a->times.size();
    return Ok;
}

FFIError om_pipeline_query_result(void* pipeline_executor_ptr, const char* algorithm_ptr, const char* attribute_ptr,
                                  OutputType attribute_type, SliceMutSystemTimestamp times, SliceMutBool validities,
                                  void* values_ptr, uint32_t capacity, uint32_t* count_ptr) {
    if (!pipeline_executor_ptr || !algorithm_ptr || !attribute_ptr || !count_ptr) return NullPointerPassed;
    *count_ptr = 0;
    Algorithm* a = find(pipeline_executor_ptr, algorithm_ptr);
    if (!a) return AlgorithmNotFound;
    Column* c = nullptr;
    for (Column& col : a->cols) if (std::strcmp(col.name, attribute_ptr) == 0) c = &col;
    if (!c) return MissingAttachments;
    if (c->type != attribute_type) return InvalidDowncast;
    size_t n = std::min<size_t>(capacity, a->times.size());
    if (times.len < n || validities.len < n) return OutOfBounds;
    if (n && (!times.data || !validities.data || !values_ptr)) return NullPointerPassed;
    for (size_t i = 0; i < n; ++i) {
        times.data[i] = a->times[i];
        validities.data[i] = c->ok[i];
        double v = c->v[i];
        switch (c->type) {
            case Bool: static_cast<uint8_t*>(values_ptr)[i] = v != 0.0; break;
            case U8: static_cast<uint8_t*>(values_ptr)[i] = (uint8_t)v; break;
            case U32: static_cast<uint32_t*>(values_ptr)[i] = (uint32_t)v; break;
            default: static_cast<float*>(values_ptr)[i] = (float)v; break;
        }
    }
    *count_ptr = (uint32_t)n;
    return Ok;
}

// Only exposes the VecF32x32 layout to the bindings; no attribute of this stand-in has that type.
void _expose_vecf32x(VecFloatx32) {}

}
