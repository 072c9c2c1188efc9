/*
 * These tests check the single-purpose button and scene scripts one at a time. Each test builds a
 * few objects with the inherited helpers, fills the script's fields, calls Play, and then drives
 * the script by invoking button onClick events or stepping the host. It then asserts on the
 * resulting transforms, sprites, audio, animator state or log lines.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AssemblyCSharp.Tests
{
    public class ButtonActionTests : SceneTest
    {
        [Fact]
        public void ResetPositionPutsBackOnlyFarMoves()
        {
            var reset = Add<ResetPosition>();
            // The position set before Play, (1,0,0), is the one the last assertion expects the
            // object to return to.
            reset.transform.position = new Vector3(1, 0, 0);
            reset.distanceToReset = 5f;
            Play();

            // The object moves 3 units from (1,0,0), which is under the distanceToReset of 5, so
            // one Step leaves it where it is.
            reset.transform.position = new Vector3(4, 0, 0);
            Host.Step();
            Assert.Equal(new Vector3(4, 0, 0), reset.transform.position);

            // The object moves exactly 5 units, equal to distanceToReset, and the assertion below
            // shows that this already counts as far enough to snap back.
            reset.transform.position = new Vector3(6, 0, 0);
            Host.Step();
            Assert.Equal(new Vector3(1, 0, 0), reset.transform.position);
        }

        [Fact]
        public void MoveButtonPutsTargetAtDestinationWorldPose()
        {
            var target = Go("Target");
            var holder = Go("Holder");
            holder.transform.position = new Vector3(2, 0, 0);
            holder.transform.rotation = Quaternion.Euler(0, 90, 0);
            var destination = Go("Destination", holder);
            // Holder is turned 90 degrees about Y, which maps the destination's local (0,0,3) onto
            // world +X. The destination therefore sits at (2,0,0) + (3,0,0) = (5,0,0) with world
            // rotation Euler(0,90,0), and the asserts expect the target to take exactly that pose.
            destination.transform.localPosition = new Vector3(0, 0, 3);
            var button = Button();
            Add<ObjectMover>().Set("targetObject", target.transform).Set("destination", destination.transform).Set("moveButtons", new[] { button });
            Play();

            button.onClick.Invoke();
            // The position is passed as the message so that a failed comparison prints the actual
            // value.
            Assert.True(new Vector3(5, 0, 0) == target.transform.position, target.transform.position.ToString());
            Assert.True(Quaternion.Euler(0, 90, 0) == target.transform.rotation);
        }

        [Fact]
        public void ImageButtonsSetTheirSprites()
        {
            var image = Add<Image>();
            var pairs = new System.Collections.Generic.List<ImageChanger.ButtonSpritePair>
            {
                new ImageChanger.ButtonSpritePair { button = Button(), sprite = new Sprite() },
                new ImageChanger.ButtonSpritePair { button = Button(), sprite = new Sprite() },
            };
            var changer = Add<ImageChanger>();
            changer.targetImage = image;
            changer.buttonSpritePairs = pairs;
            Play();

            // Clicking the second pair first and then the first shows that each button sets its
            // own sprite, whatever the click order or list position.
            pairs[1].button.onClick.Invoke();
            Assert.Same(pairs[1].sprite, image.sprite);
            pairs[0].button.onClick.Invoke();
            Assert.Same(pairs[0].sprite, image.sprite);
        }

        [Fact]
        public void SoundButtonsPlayTheirClipsOnTheSource()
        {
            var source = Add<AudioSource>();
            var pairs = new System.Collections.Generic.List<ButtonAudioPair>
            {
                new ButtonAudioPair { button = Button(), clip = new AudioClip() },
                new ButtonAudioPair { button = Button(), clip = new AudioClip() },
            };
            var go = Go("Sounds");
            // The object is kept inactive while the component is added and its fields are filled,
            // so they are in place before SetActive(true) enables it.
            go.SetActive(false);
            var player = go.AddComponent<UIButtonSoundPlayer>();
            player.targetAudioSource = source;
            player.buttonAudioPairs = pairs;
            go.SetActive(true);
            Play();

            pairs[1].button.onClick.Invoke();
            Assert.Same(pairs[1].clip, source.clip);
            Assert.True(source.isPlaying);
            pairs[0].button.onClick.Invoke();
            // Played records every clip in play order, so the second click adds to the list rather
            // than replacing the first entry.
            Assert.Equal(new[] { pairs[1].clip, pairs[0].clip }, source.Played);
        }

        [Fact]
        public void AnimationButtonsFireTheirTriggers()
        {
            var animator = Add<Animator>();
            var wave = Button();
            var skipped = Button();
            Add<UIAnimationManager>().Set("targetAnimator", animator).Set("buttonAnimationPairs", new[]
            {
                new ButtonAnimationPair { button = wave, triggerName = "Wave" },
                new ButtonAnimationPair { button = skipped, triggerName = "" },
            });
            Play();

            wave.onClick.Invoke();
            skipped.onClick.Invoke();
            Assert.True(animator.GetBool("Wave"));
            Assert.Contains(Debug.Lines, l => l.StartsWith("Warning: [UIAnimationManager]"));
        }

        [Fact]
        public void ArmatureBinderMovesClothingBonesUnderSameNamedBodyBones()
        {
            var body = Go("Body");
            var hips = Go("Hips", body);
            hips.transform.localPosition = new Vector3(0, 1, 0);
            var clothing = Go("Clothing");
            var clothHips = Go("Hips", clothing);
            // The clothing's Hips is placed 0.1 above the body's Hips at (0,1,0). The assert after
            // binding shows the bone keeps that world position instead of snapping onto the body
            // bone.
            clothHips.transform.position = new Vector3(0, 1.1f, 0);
            var skirt = Go("Skirt", clothHips);
            var binder = Add<ArmatureBinder>();
            binder.characterRoot = body.transform;
            binder.clothingRoot = clothing.transform;
            Play();

            Assert.Same(hips.transform, clothHips.transform.parent);
            Assert.Equal(new Vector3(0, 1.1f, 0), clothHips.transform.position);
            // Bones below the matched one (Skirt) stay under it, so they follow it to its new
            // parent.
            Assert.Same(clothHips.transform, skirt.transform.parent);
        }
    }
}
